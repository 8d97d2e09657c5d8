/*
 * Destroys its GameObject once the cached particle system reports no live particles, checked every
 * frame after Start.
 */
using UnityEngine;

[System.Serializable]
public class scriptAutoDestroyParticleSystem : MonoBehaviour
{
    /* ATTRIBUTES */
    private ParticleSystem ps;

    /* FUNCTIONS */
    public virtual void Main() { }

    public virtual void Start () { ps = GetComponent<ParticleSystem>(); }
	
	public virtual void Update ()
    {
        if (!ps.IsAlive()) { Destroy(gameObject); }
	}
}
