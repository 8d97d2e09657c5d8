/*
 * Drives a character's Animator through bool, integer and trigger parameters, and after each
 * frame's animation swaps the renderer's sprite for the same-named sprite from a sheet loaded from
 * Resources under Characters/ plus spritesheetName. Action methods set their flag and fire
 * forceTransition, except Walk, which fires it only when not already walking.
 */
using UnityEngine;

[System.Serializable]
public class scriptSpriteHandler : MonoBehaviour {
	public string spritesheetName;
	private Sprite[] spritesheet;
	private SpriteRenderer spriteRenderer;
	private Animator myAnimator;
	
	// Use this for initialization
	public virtual void Awake () {
		spritesheet = Resources.LoadAll<Sprite>("Characters/"+spritesheetName);
		spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		myAnimator = GetComponent<Animator>();
	}
	
	public virtual void LateUpdate() {
		string fname = spriteRenderer.sprite.name;
		// Matching by name lets one set of animations show any sheet whose frames share names; a
		// name not in the sheet leaves the animated sprite as is.
		int sheetPos = System.Array.FindIndex(spritesheet, delegate(Sprite sprite){ return sprite.name == fname; });
		if(sheetPos >= 0) {
			spriteRenderer.sprite = spritesheet[sheetPos];
		}
		
		// Once the dead_0 frame shows, both the animator and this handler stop, leaving that frame
		// on screen.
		if(fname == "dead_0"){
			myAnimator.enabled = false;
			this.enabled = false;
		}
	}
	
	public virtual void Attack() {
		myAnimator.SetBool("attacking", true);
		myAnimator.SetTrigger("forceTransition");
	}
	
	public virtual void Walk() {
		if(!myAnimator.GetBool("walking")) {
			myAnimator.SetBool("walking", true);
			myAnimator.SetTrigger("forceTransition");
		}
	}
	
	public virtual void StopWalking() {
		myAnimator.SetBool("walking", false);
	}
	
	public virtual void GetHit() {
		myAnimator.SetBool("gettingHit", true);
		myAnimator.SetTrigger("forceTransition");
	}

	public virtual void SetVisible(bool visible) {
		myAnimator.SetBool("visible", visible);
	}
	
	public virtual void Dead() {
		myAnimator.SetBool("dead", true);
		spriteRenderer.sortingLayerName = "Dead";
		myAnimator.SetTrigger("forceTransition");
	}
	
	public virtual void SetFacing(Vector2 newFacing) {
		if(newFacing.x > 0) {
			myAnimator.SetInteger("faceDir", 0);//Moving right
		} else if(newFacing.y > 0) {
			myAnimator.SetInteger("faceDir", 1);//Moving up
		} else if(newFacing.x < 0) {
			myAnimator.SetInteger("faceDir", 2);//Moving left
		} else {
			myAnimator.SetInteger("faceDir", 3);//Moving down
		}
	}

	public virtual void Main () {}
}
