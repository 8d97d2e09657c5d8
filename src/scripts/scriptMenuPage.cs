/*
 * Controls whether a whole menu page's items respond to input and where focus goes when the page
 * is unlocked. The page's CanvasGroup is switched on or off. SelectFirst then gives focus to the
 * first interactable child that is a real menu entry, or to another non-scrollbar Selectable. It
 * falls back to defaultButton if none qualifies. The EventSystem and the CanvasGroup are each
 * found once and cached.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems; 

[System.Serializable]
public class scriptMenuPage : MonoBehaviour
{
    public Selectable defaultButton;
    EventSystem eventSystem;
    CanvasGroup canvGr;

    CanvasGroup GetCanvasGroup()
    {
        // The CanvasGroup must be on this same object; its interactable flag also governs every
        // child Selectable.
        if(!canvGr) canvGr = GetComponent<CanvasGroup>();
        return canvGr;
    }

    EventSystem GetEventSystem()
    {
        if(!eventSystem) {
            GameObject obj = GameObject.Find("EventSystem");
            if(obj) eventSystem = obj.GetComponent<EventSystem>();
        }
        return eventSystem; 
    }

    public virtual void EnableButtons()
    {
        GetCanvasGroup().interactable = true;
        SelectFirst();
    }

    public virtual void DisableButtons()
    {
        GetCanvasGroup().interactable = false;
    }

    public virtual void SelectFirst()
    {
        // Clearing first makes the currentSelectedGameObject check at the end reflect only this
        // pass, not an older selection.
        SelectNothing();
        // Inactive children are included, so order follows the hierarchy; IsInteractable then
        // filters out disabled ones.
        Selectable[] items = GetComponentsInChildren<Selectable>(true);
        foreach(Selectable button in items) {
            if(button.IsInteractable()) {
                scriptMenuItem menuItem = button.GetComponent<scriptMenuItem>();
                if(menuItem) {
                    // Entries still marked as samples are skipped, so a sample entry never takes
                    // focus.
                    if((menuItem.IsSample() == false) && (button.gameObject != null)) {
                        GetEventSystem().SetSelectedGameObject(button.gameObject);
                        break; 
                    }
                } else if((button.gameObject != null) && (!button.gameObject.GetComponent<Scrollbar>())) {
                    GetEventSystem().SetSelectedGameObject(button.gameObject);
                    break;
                }
            }
        }
        // Used only when the loop selected nothing, e.g. an empty or fully locked page.
        if(!GetEventSystem().currentSelectedGameObject)
            GetEventSystem().SetSelectedGameObject(defaultButton.gameObject);
    }

    public virtual void SelectNothing()
    {
        GetEventSystem().SetSelectedGameObject(null);
    }
}
