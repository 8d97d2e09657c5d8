using UnityEngine;

[System.Serializable]
public class scriptUpgradeMenuItem : scriptMenuItem {

	private Upgrade upgrade;
	public scriptTownMenu shopMenu;
	public bool purchasable;

	public override void setUpgrade(Upgrade uppy)
	{
		upgrade = uppy;
	}
	public override void SetDetailText()
	{
		shopMenu.SetDetailText(upgrade);
	}

	public override string getName()
	{
		return upgrade.name;
	}

	public override void Buy()
	{
		shopMenu.BuyUpgrade(upgrade);
	}

	public override void Update()
	{
		if(gameObject.active && purchasable)
		{
			if(GetEventSystem().currentSelectedGameObject == gameObject && Input.GetButtonDown("Submit"))
				Buy();
		}
	}
}
