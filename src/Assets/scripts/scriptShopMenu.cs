using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[System.Serializable]
public class scriptShopMenuItem : scriptMenuItem {
	private InventoryItem item;
	private bool highlighted = false;
	public scriptTownMenu shopMenu;
	
	public override void setItem(InventoryItem itm) {
		item = itm;
	}
	
	public override void SetDetailText() {
		if(item != null) {
			shopMenu.SetDetailText(item);
		} else {
			shopMenu.SetDetailText(myIndex);
		}
	}
	
	public override string getName() {
		return transform.Find("ItemName").GetComponent<Text>().text;
	}

	public override void Select() {
		highlighted = !highlighted;
		
		if(highlighted)
			shopMenu.AddSelectedItem(myIndex);
		else
			shopMenu.RemoveSelectedItem(myIndex);

		GetAnimator().SetBool("isMultiSelected", highlighted);
	}
	
	public override void Sell() {
		shopMenu.SellItems(myIndex);
	}
	
	public override void Buy() {
		shopMenu.BuyItem(item);
	}

	public override void Update() {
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
