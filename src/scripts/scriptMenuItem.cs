/*
 * Drives one entry in a scrolling menu list. Opening the entry plays the "open" animator state,
 * makes the entry's own button group interactable, focuses its first active default button and
 * locks every other item on the enclosing page. Closing it reverses those steps. While the menu is
 * choosing a spell as a target, both actions hand the entry to the menu or do nothing. The entry
 * finds its page by walking up the hierarchy and caches it. OnSelect scrolls the list so the
 * focused entry is visible, and it needs Start to have cached the list and viewport transforms
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System; 

[Serializable]
public class scriptMenuItem : MonoBehaviour
{
    public scriptMenu menu;
    /// <summary>
    /// Checked in order by SelectFirstButton, where the first button whose GameObject is itself
    /// active gets focus, so array order sets priority.
    /// </summary>
    public Selectable[] defaultButtonList;
    protected int myIndex;
    /// <summary>
    /// Starts true and only NotSample clears it; scriptMenuPage.SelectFirst never gives focus to an
    /// entry still marked as a sample.
    /// </summary>
    protected bool isSample = true;  
    EventSystem eventSystem;
    scriptMenuPage parentPage;
    CanvasGroup myButtons;
    Animator anim8r;
    RectTransform rectTransform;
    RectTransform list;
    RectTransform scroller;

    public virtual void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // The casts require this entry to sit directly under the list RectTransform, and the list
        // directly under the scrolling viewport; OnSelect measures against both.
        list = (RectTransform)transform.parent;
        scroller = (RectTransform)list.parent;
    }

    scriptMenuPage GetParentPage()
    {
        // Climbs parent by parent until a transform carries scriptMenuPage, then caches it so the
        // walk happens once.
        if(!parentPage) {
            Transform trs = transform; 
            while(true) {
                trs = trs.parent;
                parentPage = trs.GetComponent<scriptMenuPage>();
                if(parentPage) break;
            }
        }
        return parentPage;
    }

    CanvasGroup GetMyButtons()
    {
        // GetComponentInChildren checks this object before its children; the found group gates the
        // entry's own context buttons and is cached after the first lookup.
        if(!myButtons)
            myButtons = GetComponentInChildren<CanvasGroup>();
        return myButtons; 
    }

    protected virtual Animator GetAnimator()
    {
        if(anim8r == null) anim8r = GetComponent<Animator>();
        return anim8r;
    }

    protected virtual EventSystem GetEventSystem()
    {
        if(!eventSystem) {
            // Looked up by object name, so the scene's event system object must be called
            // "EventSystem"; if it is not found the field stays null and the search repeats on the
            // next call.
            GameObject obj = GameObject.Find("EventSystem");
            if(obj) eventSystem = obj.GetComponent<EventSystem>();
        }
        return eventSystem; 
    }

    public virtual void DisplayContextMenu()
    {
        // During spell targeting, activating an entry passes it to the menu as the chosen target
        // instead of opening its panel.
        if(menu.IsSelectingSpellAsTarget()) menu.SelectSpellAsTarget(gameObject);
        else {
            if(GetAnimator()) GetAnimator().SetBool("open", true);
            SetDetailText();
            EnableMyButtons();
            // Focus moves into the entry's buttons before the page is made non-interactable, so
            // the selection is not left on a locked item.
            SelectFirstButton();
            DisableAllMenuItems();
        }
    }

    public virtual void SelectFirstButton()
    {
        foreach(Selectable button in defaultButtonList) {
            // activeSelf ignores the parents' state, so a button counts as active even when an
            // ancestor is hidden.
            if(button.gameObject.activeSelf) {
                GetEventSystem().SetSelectedGameObject(button.gameObject);
                break;
            }
        }
    }


    void DisableAllMenuItems()
    {
        GetParentPage().DisableButtons();
    }

    public virtual void DisableMyButtons()
    {
        if(GetMyButtons()) GetMyButtons().interactable = false;
    }

    public virtual void SetDetailText()
    {
    }

    public virtual void HideContextMenu()
    {
        // Matches the early branch in DisplayContextMenu, so nothing closes while a spell target
        // is being chosen.
        if(menu.IsSelectingSpellAsTarget()) return;
        if(GetAnimator()) GetAnimator().SetBool("open", false);
        DisableMyButtons();
        // EnableButtons makes the page select its first eligible item, so focus is then moved back
        // to this entry to return the cursor to where the panel was opened.
        EnableAllMenuItems();
        GetEventSystem().SetSelectedGameObject(this.gameObject);
    }

    void EnableAllMenuItems()
    {
        GetParentPage().EnableButtons();
    }

    protected virtual void EnableMyButtons()
    {
        if(GetMyButtons()) GetMyButtons().interactable = true;
    }

    public virtual void setIndex(int ind)
    {
        myIndex = ind; 
    }

    public virtual void NotSample()
    {
        isSample = false;
        // A new Navigation set to Automatic replaces the Selectable's existing navigation, so the
        // entry takes part in arrow-key movement once it is no longer a sample.
        Navigation nav = new Navigation();
        nav.mode = Navigation.Mode.Automatic;
        Selectable mySB = GetComponent<Selectable>(); 
        if(mySB) mySB.navigation = nav;
    }

    public virtual bool IsSample()
    {
        return isSample; 
    }

    public virtual void OnSelect(BaseEventData eventData)
    {
        // Scroll the panel to where the selectable is
        if(scroller.rect.height >= list.rect.height) return;
        // Treats -offsetMax.y and -offsetMin.y as the distances from the list's top to this
        // entry's top and bottom, and list.offsetMax.y as the current scroll amount. If the
        // entry's top is above the visible area, the list scrolls up to the entry's top. It snaps
        // to 0 when the entry is less than one entry-height from the top. Example: top at 40,
        // scroll 100, height 30 gives a scroll of 40; with a height of 50 the scroll becomes 0.
        if(-rectTransform.offsetMax.y < list.offsetMax.y) {
            if(Mathf.Abs(rectTransform.offsetMax.y) < rectTransform.rect.height) {
                list.offsetMax = new Vector2(list.offsetMax.x, 0);
            } else {
                list.offsetMax = new Vector2(list.offsetMax.x, -rectTransform.offsetMax.y);
            }
        } else if(-rectTransform.offsetMin.y > scroller.rect.height + list.offsetMax.y) {
            list.offsetMax = new Vector2(list.offsetMax.x, -(scroller.rect.height + rectTransform.offsetMin.y));
        }
    }
}
