/*
 * Gives a character a list of InventoryItems and handles logging, money and dropping. AddItem adds
 * a found item's count to an existing stack of its type, but a spell always gets a new entry, as
 * it does in AddSpell. A player's Monies go to scriptPlayer's total instead of the list.
 * ReduceItemCount removes an item once its count reaches zero, and Kill drops every item.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class scriptInventory : scriptCharacter {

	public Transform itemPrototype;
	public List<InventoryItem> inventory;

	public override void Awake()
	{
		base.Awake();

		if(inventory == null)
			inventory = new List<InventoryItem>();
		foreach(InventoryItem item in inventory)
			item.Init();
	}

	public virtual List<InventoryItem> getInventory()
	{
		return inventory;
	}
	public virtual void setInventory(List<InventoryItem> newInventory)
	{
		inventory = newInventory;
	}

	public virtual void AddItem(ItemType type, int count, bool logIt)
	{
		string itemName = ItemCatalogue.Items[(int)type].name;
		// The article depends only on the name's first character being an uppercase vowel; for a
		// count above 1 the number replaces the article, and the name is not made plural.
		if(logIt) stepper.AddLog(getNameProgressive() + " found " + ((count > 1) ? count + " " : ("AEIOU".IndexOf(itemName[0]) >= 0 ? "an " : "a ")) + itemName + ".");

		if(type == ItemType.Monies && player)
		{
			scriptPlayer.AddMonies(count);
			return;
		}

		int index = inventory.FindIndex(delegate(InventoryItem item){ return item.type == type; });
		if(index >= 0 && type != ItemType.Spell)
			inventory[index].count += count;
		else
			inventory.Add(new InventoryItem(type, count));
	}

	public virtual void AddSpell(Spell spell, int charges, bool logIt)
	{
		if(logIt) stepper.AddLog(getNameProgressive() + " found " + "<color=#cc88ffff>" + spell.getName() + ".</color>");

		if(player)
			scriptPlayer.AddToSeenSpells(spell);

		inventory.Add(new InventoryItem(spell, charges));
	}

	public virtual void DropItem(int index)
	{
		inventory[index].ToItem(itemPrototype, activeObject.NearestItemlessPosition());
		RemoveFromInventory(index);
	}

	public virtual void DropAllItems()
	{
		// Drops from the end, so the index passed to DropItem stays valid as the list shrinks.
		while(inventory.Count > 0)
			DropItem(inventory.Count - 1);
	}

	//returns whether the item ran out and was removed
	public virtual bool ReduceItemCount(int index)
	{
		inventory[index].count--;
		if(inventory[index].count > 0)
			return false;

		RemoveFromInventory(index);
		return true;
	}

	public virtual void IncreaseItemCount(int index)
	{
		inventory[index].count++;
	}

	public virtual void RemoveFromInventory(int index)
	{
		inventory.RemoveAt(index);
	}

	public override void Kill()
	{
		base.Kill();
		DropAllItems();
	}
}
