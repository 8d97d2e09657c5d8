/*
 * Squares a minimap camera and shrinks its viewport to a whole multiple of twice the orthographic
 * size, keeping the original right and top edges.
 */
using UnityEngine;
using System; 
using System.Linq;

[Serializable]
public class scriptMinimap : MonoBehaviour
{
    Camera myCamera;

    public virtual void Start()
    {
        myCamera = GetComponent<Camera>();
        myCamera.aspect = 1f;
        resizeMinimap();
    }

    void resizeMinimap()
    {
        // Example: orthographic size 10 and width 250 give 250 - 250 % 20 = 240; the size is never
        // below 20.
        float pSize = Mathf.Max(myCamera.orthographicSize * 2, myCamera.pixelWidth - myCamera.pixelWidth % (myCamera.orthographicSize * 2));
        // Shifting the origin by the amount removed, e.g. 10, keeps the far edges fixed while the
        // rect shrinks.
        myCamera.pixelRect = new Rect(myCamera.pixelRect.left - (pSize - myCamera.pixelWidth), myCamera.pixelRect.top - (pSize - myCamera.pixelHeight), pSize, pSize);
    }
}
