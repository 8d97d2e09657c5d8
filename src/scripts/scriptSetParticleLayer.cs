/*
 * Puts this object's renderer on the named sorting layer on Awake; the default is "Default".
 */
using UnityEngine;
using System; 

[Serializable]
public class scriptSetParticleLayer : MonoBehaviour
{
    public string setLayer;
    public scriptSetParticleLayer()
    {
        setLayer = "Default"; 
    }

    public virtual void Awake()
    {
        Renderer rndr = GetComponent<Renderer>();
        if(rndr) rndr.sortingLayerName = setLayer; 
    }
}
