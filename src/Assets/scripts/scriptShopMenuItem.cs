/*
 * Forwards input on a shop menu entry to its scriptTownMenu, each frame while the entry is the
 * EventSystem's selected object. An entry given an InventoryItem is bought on Submit; one without
 * is sold by myIndex on Submit or toggled into a multi-selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[System.Serializable]
public class scriptShopMenuItem : scriptMenuItem {
	private InventoryItem item;
	private bool highlighted = false;
	public scriptTownMenu shopMenu;
	
	public virtual void setItem(InventoryItem itm) {
		item = itm;
	}
	
	public override void SetDetailText() {
		if(item != null) {
			shopMenu.SetDetailText(item);
		} else {
			shopMenu.SetDetailText(myIndex);
		}
	}
	
	public virtual string getName() {
		return transform.Find("ItemName").GetComponent<Text>().text;
	}

	public virtual void Select() {
		// Each press flips this flag, keeping the menu's selected set and the isMultiSelected
		// animation in step.
		highlighted = !highlighted;
		
		if(highlighted)
			shopMenu.AddSelectedItem(myIndex);
		else
			shopMenu.RemoveSelectedItem(myIndex);

		GetAnimator().SetBool("isMultiSelected", highlighted);
	}
	
	public virtual void Sell() {
		shopMenu.SellItems(myIndex);
	}
	
	public virtual void Buy() {
		shopMenu.BuyItem(item);
	}

	public virtual void Update() {
		//If we're in Shopping, check inputs
		if(gameObject.active && (GetEventSystem().currentSelectedGameObject == gameObject)) {
			if(Input.GetButtonDown("Submit")) {
				if(item != null) {
					Buy();
				} else {
					Sell();
				}
			} else if(Input.GetButtonDown("Multiselect")) {
				Select();
			}
		}
	}
}
