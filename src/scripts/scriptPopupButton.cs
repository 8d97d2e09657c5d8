using UnityEngine;
using System; 
using UnityEngine.UI;
using Boo.Lang; //for ICallable

//the basic popup script
[Serializable]
public class scriptPopupButton : MonoBehaviour
{
    public scriptPopup PopupParent;
    ICallable reactionFunc;

    public virtual void setName(string name)
    {
        transform.Find("ButtonName").GetComponent<Text>().text = name;
    }

    public virtual void setCallback(ICallable cbFunc)
    {
        reactionFunc = cbFunc;
    }

    //the message received by the button component if it's clicked
    public virtual void GetClicked()
    {
        // setCallback must have run first. The popup closes after the callback.
        reactionFunc.Call(new object[0]);
        PopupParent.CloseMe();
    }

    public virtual void GetClickedMaybe()
    {
        // Submit takes precedence over Cancel. Cancel closes the popup without calling the
        // callback.
        if(Input.GetButton("Submit")) GetClicked();
        else if(Input.GetButton("Cancel")) PopupParent.CloseMe();
    }
}
