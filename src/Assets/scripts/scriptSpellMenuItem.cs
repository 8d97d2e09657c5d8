/*
 * Menu entry for one spell, addressed to the shared menu by myIndex plus an isInMemory flag that
 * setVars fills in, so each action reaches the menu with both values. Use and Equip close the
 * context menu first; Identify builds a popup of spell components, each opening a text prompt
 * whose answer goes to SelfIdentifySpell.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[System.Serializable]
public class scriptSpellMenuItem : scriptMenuItem {
	public GameObject myEquipButton;
	public RectTransform EquippedIcon;
	public GameObject myMemorizeButton;
	private bool isInMemory = false;

	public override void SetDetailText() {
		menu.SetSpellDetailText(myIndex, isInMemory);
	}
	
	public virtual void setVars(int ind, bool isInMem) {
		myIndex = ind;
		isInMemory = isInMem;
	}
	
	public virtual void setAsEquipped() {
		EquippedIcon.gameObject.SetActive(true);
		HideEquip();
	}
	
	public virtual string getName() {
		return transform.Find("SpellName").GetComponent<Text>().text;
	}
	
	public virtual void HideEquip() {
		myEquipButton.SetActive(false);
	}
	
	public virtual void HideMemorize() {
		myMemorizeButton.SetActive(false);
	}
	
	public virtual void Use() {
		HideContextMenu();
		menu.UseSpell(myIndex, isInMemory);
	}

	public virtual void Equip () {
		HideContextMenu();
		menu.EquipSpell(myIndex, isInMemory);
	}
	
	public virtual void Identify() {
		HideContextMenu();
		
		List<string> SpellComponents = new List<string>(System.Enum.GetNames(typeof(SpellComponent)));
		
		List<System.Action> toIds = new List<System.Action>();
		
		for (int i = 0; i < SpellComponents.Count; i++) {
			// Names and values come from the same enum in the same order, so index i pairs a popup
			// label with its component; i_comp is declared inside the loop, so each delegate keeps
			// its own component rather than the last one.
			object i_comp = System.Enum.GetValues(typeof(SpellComponent)).GetValue(i);
			toIds.Add(delegate {
					menu.SummonPrompt(
						"What is the " + System.Enum.GetName(typeof(SpellComponent), i_comp).ToLower() + " of this spell?",
						string.Empty,
						delegate(string newID) { 
							menu.SelfIdentifySpell(myIndex, isInMemory, (SpellComponent)i_comp, newID);
						});
				});
		}
		
		menu.SummonPopup(
			"What would you like to identify?",
			SpellComponents.ToArray(),
			toIds.ToArray());
	}
	
	public virtual void IdentifyRandom() {
		menu.IdentifySpell(myIndex, isInMemory);
	}

	public virtual void Memorize() {
		menu.MemorizeSpell(myIndex);
	}
}
