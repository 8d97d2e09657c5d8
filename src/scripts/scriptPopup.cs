using UnityEngine;
using System; 
using System.Collections;
using System.Collections.Generic;

//the script that manages the popup summoned off the pause menu
[Serializable]
public class scriptPopup : MonoBehaviour
{
    public scriptMenu menu; 

    public virtual void CloseMe()
    {
        StartCoroutine(Close());
    }

    public virtual IEnumerator Close()
    {
        // Buttons are re-enabled and the popup removed from the menu first. Destruction waits one
        // frame.
        menu.EnableButtons();   
        menu.RemovePopup(transform);
        yield return null;
        Destroy(gameObject);
    }
}
