/*
 * Shop entry for one Upgrade: detail text and buying are passed to the town menu, and each frame
 * Submit buys it when this entry is active, purchasable and selected in the event system.
 */
using UnityEngine;

[System.Serializable]
public class scriptUpgradeMenuItem : scriptMenuItem {

	private Upgrade upgrade;
	public scriptTownMenu shopMenu;
	public bool purchasable;

	public virtual void setUpgrade(Upgrade uppy)
	{
		upgrade = uppy;
	}
	public override void SetDetailText()
	{
		shopMenu.SetDetailText(upgrade);
	}

	public virtual string getName()
	{
		return upgrade.name;
	}

	public virtual void Buy()
	{
		shopMenu.BuyUpgrade(upgrade);
	}

	public virtual void Update()
	{
		if(gameObject.active && purchasable)
		{
			if(GetEventSystem().currentSelectedGameObject == gameObject && Input.GetButtonDown("Submit"))
				Buy();
		}
	}
}
