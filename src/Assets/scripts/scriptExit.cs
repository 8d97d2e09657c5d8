using UnityEngine;

//the exit of the floor: stepping onto it asks the player to go on
[System.Serializable]
public class scriptExit : MonoBehaviour {
	public virtual void OnTriggerEnter(Collider other) {
		scriptPlayerController playerController = other.GetComponent<scriptPlayerController>();
		if(playerController)
			playerController.OnExit();
	}
}
