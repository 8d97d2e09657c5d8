/*
 * Represents a stack of one kind of item: its ItemType, count, identified flag and the Spell it
 * carries. Consumable types get a fixed, named spell from SetItemSpell, which runs in the ItemType
 * constructors and in Init. Init also gives a random count and a strength-based spell to items
 * that still hold the default spell. Name and cost come from ItemCatalogue.Items indexed by the
 * type's integer value, and ToItem passes the same fields to a spawned world object.
 */
using System;
using UnityEngine;

[Serializable]
public class InventoryItem
{
	public ItemType type;

	public Spell spell;

	public float spellStrength;

	public int count;

	public bool isIdentified;

	/// <summary>
	/// Guards Init so the random count and spell generation run at most once per instance.
	/// </summary>
	private bool isInited;

	public InventoryItem(Spell s, int c)
	{
		type = ItemType.Spell;
		spell = s;
		count = c;
	}

	public InventoryItem(ItemType t, int c)
	{
		type = t;
		count = c;
		SetItemSpell();
	}

	public InventoryItem(ItemType t)
	{
		type = t;
		count = 1;
		SetItemSpell();
	}

	public virtual void Init()
	{
		// Returns early when already initialised or when the spell does not compare equal, via
		// Spell.Equals, to those zero arguments, so an item that was given a spell keeps it.
		if (isInited || !spell.Equals(0, 0, SpellTarget.Spell, 0, 0))
		{
			return;
		}
		if (type == ItemType.Spell)
		{
			spell = Spell.New(spellStrength);
		}
		if (count <= 0)
		{
			// A zero or negative count becomes a random 1 to 9, because the int overload of
			// Random.Range excludes its upper bound.
			count = UnityEngine.Random.Range(1, 10);
		}
		SetItemSpell();
		isInited = true;
	}

	public virtual string getName() => (type != ItemType.Spell) ? ItemCatalogue.Items[(int)type].name : spell.getName();

	/// <summary>
	/// Spell scrolls scale the catalogue cost by 0.5 + ln(count)/2. With cost 100, count 1 gives
	/// 100 × 0.5 = 50 and count 10 gives 100 × 1.651 = 165 after truncation. Other types take the
	/// catalogue cost unchanged.
	/// </summary>
	public virtual int getCost() => (int)(ItemCatalogue.Items[(int)type].cost * ((type != ItemType.Spell) ? 1f : 0.5f + Mathf.Log(count) / 2f));

	public virtual Transform ToItem(Transform itemPrototype, Vector3 position)
	{
		Transform dropped = (Transform)UnityEngine.Object.Instantiate(itemPrototype, position, itemPrototype.rotation);
		dropped.GetComponent<scriptItem>().setItem(type, spell, count, isIdentified);
		return dropped;
	}

	/// <summary>
	/// Depends on ItemType declaration order: any type numbered at or below HealthPotion is usable,
	/// except Spell.
	/// </summary>
	public virtual bool CanBeUsed() => type <= ItemType.HealthPotion && type != ItemType.Spell;

	public virtual bool CanBeEquipped() => type == ItemType.Spell;

	public virtual bool CanBeDropped() => true;

	private Spell GetHealthPotionSpell()
	{
		SpellEffect[] spellTypes = Spell.SpellTypes();
		int spellIndex = 0;
		// Scans forward, so the first SpellHeal entry wins; if there is none, the index stays 0.
		for (int i = 0; i < spellTypes.Length; i++)
		{
			if (spellTypes[i].GetType() == typeof(SpellHeal))
			{
				spellIndex = i;
				break;
			}
		}
		Spell spell = Spell.New(spellIndex, 5, SpellTarget.Self);
		spell.setExclusiveName("Health Potion");
		spell.setUseTerminology("use", "uses");
		return spell;
	}

	private Spell GetIdentifierSpell()
	{
		SpellEffect[] spellTypes = Spell.SpellTypes();
		int spellIndex = 0;
		// Scans from the end, so the last SpellIdentify entry wins; index 0 is used when none
		// matches, as in the energy and portal lookups below.
		for (int i = spellTypes.Length - 1; i >= 0; i--)
		{
			if (spellTypes[i].GetType() == typeof(SpellIdentify))
			{
				spellIndex = i;
				break;
			}
		}
		Spell spell = Spell.New(spellIndex, 1, SpellTarget.Spell);
		spell.setExclusiveName("Identifier");
		spell.setUseTerminology("use", "uses");
		return spell;
	}

	private Spell GetEnergyPotionSpell()
	{
		SpellEffect[] spellTypes = Spell.SpellTypes();
		int spellIndex = 0;
		for (int i = spellTypes.Length - 1; i >= 0; i--)
		{
			if (spellTypes[i].GetType() == typeof(SpellRestoreEnergy))
			{
				spellIndex = i;
				break;
			}
		}
		Spell spell = Spell.New(spellIndex, 5, SpellTarget.Self);
		spell.setExclusiveName("Energy Potion");
		spell.setUseTerminology("use", "uses");
		return spell;
	}

	private Spell GetPortalStoneSpell()
	{
		SpellEffect[] spellTypes = Spell.SpellTypes();
		int spellIndex = 0;
		for (int i = spellTypes.Length - 1; i >= 0; i--)
		{
			if (spellTypes[i].GetType() == typeof(SpellReturn))
			{
				spellIndex = i;
				break;
			}
		}
		Spell spell = Spell.New(spellIndex, 1, SpellTarget.Self, 0, 1);
		spell.setExclusiveName("Portal Stone");
		spell.setUseTerminology("use", "uses");
		return spell;
	}

	/// <summary>
	/// Types not listed here leave the spell field untouched.
	/// </summary>
	private void SetItemSpell()
	{
		switch (type)
		{
		case ItemType.HealthPotion:
			spell = GetHealthPotionSpell();
			break;
		case ItemType.Identifier:
			spell = GetIdentifierSpell();
			break;
		case ItemType.EnergyPotion:
			spell = GetEnergyPotionSpell();
			break;
		case ItemType.PortalStone:
			spell = GetPortalStoneSpell();
			break;
		}
	}

	public virtual InventoryItem TakeOne()
	{
		// Decrements this stack and returns a new one-item stack of the same type, built through
		// the ItemType constructor so consumable spells are created fresh.
		count--;
		return new InventoryItem(type);
	}
}
