/*
 * Menu row for one inventory entry: each button calls HideContextMenu, then passes myIndex to the
 * menu's use, equip or drop action; SetButtons toggles the three buttons from flags in that order.
 */
using UnityEngine;

[System.Serializable]
public class scriptInventoryMenuItem : scriptMenuItem {
	public GameObject myUseButton;
	public GameObject myEquipButton;
	public GameObject myDropButton;

	public override void SetDetailText() {
		menu.SetDetailText(myIndex);
	}

	//which of use, equip and drop this item offers
	public virtual void SetButtons(bool[] buttons) {
		myUseButton.SetActive(buttons[0]);
		myEquipButton.SetActive(buttons[1]);
		myDropButton.SetActive(buttons[2]);
	}

	public virtual void Use() {
		HideContextMenu();
		menu.UseItem(myIndex);
	}

	public virtual void Equip() {
		HideContextMenu();
		menu.EquipItem(myIndex);
	}

	public virtual void Drop() {
		HideContextMenu();
		menu.DropItem(myIndex);
	}
}
