/*
 * On load, resets static game state (identified spells, spell language, floor number, loaded
 * player), then shows one randomly chosen title object and hides the rest.
 */
using UnityEngine;

[System.Serializable]
public class scriptStartScreen : MonoBehaviour {
	public GameObject[] titles;
	
	// Use this for initialization
	public virtual void Start () {
		Spell.identified = null;
		SpellLanguage.ReInitLanguage();
		scriptLevelCreate.ResetFloorNumber();
		scriptPlayer.UnloadPlayer ();
		
		int titleInd = Random.Range(0, titles.Length);
		
		for(int i = 0; i < titles.Length; i++) {
			titles[i].SetActive(i == titleInd);
		}
	
	}
	
	public virtual void StartGame () {
		Application.LoadLevel ("Generator");
	}

	public virtual void Main () {}
}
