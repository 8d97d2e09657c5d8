/*
 * Collects what a spell would hit from two sources: trigger contacts with Player, Enemy, Wall or
 * Destructable objects, and objects the level map reports at the rounded positions from
 * getPositions. Map hits are added to both lists on each getTargets call and removed again at the
 * start of the next, so only contact hits persist between calls. Subclasses can override
 * getPositions and OutOfBounds.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class scriptSpellTargetingCollider : MonoBehaviour {
	public delegate void TargetingFunc(GameObject[] targets, Vector3[] positions);

	protected List<GameObject> targetsList;
	protected List<GameObject> nonColliderTargetsList;
	protected scriptLevelCreate levelCreator;
	
    public scriptSpellTargetingCollider() {
		targetsList = new List<GameObject>();
		nonColliderTargetsList = new List<GameObject>();
	}
	
	public virtual void Awake() {
	}
	
	public virtual void Start() {
		GameObject stepper = GameObject.Find("Stepper");
		if(stepper) {
			levelCreator = stepper.GetComponent<scriptLevelCreate>();
		}
	}
	
	public virtual void OnTriggerEnter(Collider other) {
		if(other.tag == "Player" ||
			other.tag == "Enemy" ||
			other.tag == "Wall" ||
			other.tag == "Destructable") {
			
			targetsList.Add(other.gameObject);
		}
	}
	
	public virtual void OnTriggerExit(Collider other) {
		if(other.tag == "Player" ||
			other.tag == "Enemy" ||
			other.tag == "Wall" ||
			other.tag == "Destructable") {
			
			targetsList.Remove(other.gameObject);
		}
	}
	
	public virtual GameObject[] getTargets() {
		CheckNonColliderTargets();
		
		// Drops entries destroyed since they entered, as well as any whose tag has since changed
		// to one outside the accepted four.
		targetsList.RemoveAll(delegate(GameObject go){
				return !go ||
					(go.transform.tag != "Player" &&
					go.transform.tag != "Enemy" &&
					go.transform.tag != "Wall" &&
					go.transform.tag != "Destructable");
			});
		
		return targetsList.ToArray();
	}
	
	public virtual GameObject getTarget() {
		GameObject[] targets = getTargets();
		
		return (targets.Length > 0) ? getTargets()[0] : null;
	}
	
	public virtual void OnDisable() {
		targetsList.Clear();
		nonColliderTargetsList.Clear();
	}

	public virtual Vector3[] getPositions(){
		return new Vector3[1]{ transform.position };
	}
	
	protected virtual void CheckNonColliderTargets() {
		ClearNonColliderTargets();
		
		// Without a scriptLevelCreate found on the Stepper object, or while its dontGenerate flag
		// is set, only trigger contacts count.
		if(!levelCreator) return;
		if(levelCreator.dontGenerate) return;
		
		Vector3[] positions = getPositions();
		
		foreach(Vector3 pos in positions) {
			// Positions are rounded to map cells, e.g. (2.6, 0, -0.4) checks cell (3, 0); the
			// lookup below still runs after OutOfBounds.
			if(!levelCreator.IsInBounds(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z))) {
				OutOfBounds();
			}
			
			Transform ObjectAtPos = levelCreator.ObjectAtMapPos(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z));
			
			if(ObjectAtPos) {
				targetsList.Add(ObjectAtPos.gameObject);
				nonColliderTargetsList.Add(ObjectAtPos.gameObject);
			}
		}
	}
	
	protected virtual void ClearNonColliderTargets() {
		if(!levelCreator) return;
		if(levelCreator.dontGenerate) return;
		
		foreach(GameObject go in nonColliderTargetsList) {
			targetsList.Remove(go);
		}
		
		nonColliderTargetsList.Clear();
	}
	
	protected virtual void OutOfBounds() {
	}
	
	public virtual void Main () {}
}
