using UnityEngine;

//shows its minimap mark once the player has seen it
[System.Serializable]
public class scriptFoundObject : MonoBehaviour {
	private Transform mmQuad;

	public virtual void Awake() {
		mmQuad = transform.Find("mmQuad");
		if(mmQuad)
			mmQuad.gameObject.SetActive(false);
	}

	public virtual void Reveal() {
		if(mmQuad)
			mmQuad.gameObject.SetActive(true);
	}
}
