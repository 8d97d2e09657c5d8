/*
 * Holds the camera 9.5 units above the Player-tagged object, in LateUpdate so the player's
 * movement that frame is already applied.
 */
using UnityEngine;

[System.Serializable]
public class scriptCamera : MonoBehaviour
{
    /* ATTRIBUTES */
    private Transform player;

    /* FUNCTIONS */
    public virtual void Main() { }

    public virtual void Start () { }
	
	public virtual void LateUpdate()
    {
        if (GetPlayer())
        {
            transform.position = player.position + 9.5f * Vector3.up;
        }
	}

    private Transform GetPlayer()
    {
        // Searches by tag only while no live player is cached.
        if (!(player))
        {
            GameObject fetch = GameObject.FindGameObjectWithTag("Player");
            if (fetch) { player = fetch.transform; }
        }
        return player;
    }
}
