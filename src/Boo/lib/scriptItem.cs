/*
 * An item lying on the floor. Start gives an item not already filled by setItem a random type: a
 * spell with a count of 1 to 9, or monies scaled from the level's spell level. setItem stores the
 * contents and shows that type's catalogue sprite. When the player's collider enters, the contents
 * go into its inventory and the item is destroyed, unless the item was placed on the player and is
 * still waiting for it to step off.
 */
using System;
using UnityEngine;

//an item lying on the floor: the player walking onto it picks it up
[Serializable]
public class scriptItem : MonoBehaviour
{
	private ItemType type;

	private Spell spell;

	private int count;

	private bool identified;

	private bool isSet;

	private bool waitForExit;

	public virtual void Start()
	{
		if (!isSet)
		{
			//the level's random items
			ItemType randomType = (ItemType)UnityEngine.Random.Range(0, ItemCatalogue.Items.Length);
			InventoryItem item = new InventoryItem(randomType);
			if (randomType == ItemType.Spell)
			{
				item.spell = Spell.New(scriptLevelCreate.getSpellLevel());
				// 1 to 9, the maximum being excluded.
				item.count = UnityEngine.Random.Range(1, 10);
			}
			else if (randomType == ItemType.Monies)
			{
				// For example, a spell level of 3.4 gives 7 monies.
				item.count = Mathf.RoundToInt(scriptLevelCreate.getSpellLevel() * 2);
			}
			setItem(item.type, item.spell, item.count, false);
		}
	}

	public virtual void setItem(ItemType newType, Spell newSpell, int newCount, bool isIdentified)
	{
		type = newType;
		spell = newSpell;
		count = newCount;
		identified = isIdentified;
		isSet = true;
		//dropped at the player's feet: not picked up again before the player has left
		waitForExit = Physics.OverlapSphere(transform.position, 0.25f, 1 << LayerMask.NameToLayer("Player")).Length > 0;

		SpriteRenderer icon = GetComponentInChildren<SpriteRenderer>();
		if (icon)
		{
			icon.sprite = ItemCatalogue.Items[(int)type].sprite;
		}
	}

	public virtual void OnTriggerEnter(Collider other)
	{
		scriptInventory inventory = other.GetComponent<scriptInventory>();
		if (waitForExit || other.tag != "Player" || !inventory)
		{
			return;
		}
		if (type == ItemType.Spell)
		{
			inventory.AddSpell(spell, count, true);
			// Marks the last inventory entry, taken as the spell just added, with this item's
			// identified flag.
			inventory.getInventory()[inventory.getInventory().Count - 1].isIdentified = identified;
		}
		else
		{
			inventory.AddItem(type, count, true);
		}
		UnityEngine.Object.Destroy(gameObject);
	}

	public virtual void OnTriggerExit(Collider other)
	{
		if (other.tag == "Player")
		{
			waitForExit = false;
		}
	}
}
