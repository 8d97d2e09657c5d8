/*
 * Defines the fixed table of nine item definitions. InventoryItem indexes it with (int)ItemType,
 * so the entry order must match the ItemType enum. Initialising the table builds each Item, which
 * loads its sprite from Resources through Item's cache.
 */
using System;

public static class ItemCatalogue
{
	[NonSerialized]
	public static Item[] Items = new Item[9]
	{
		new Item("Unidentified Spell", 100, "Spell", "A spell scroll you found.  Who knows what it does?", "scroll"),
		new Item("Identification Glass", 200, "Consumable", "A special looking glass that allows the user to identify the effects of any magic item he looks at through it.", "identifier"),
		new Item("Portal Stone", 200, "Consumable", "A stone etched with runes that will transport you back to town.", "stone"),
		new Item("Well Done Steak", 50, "Consumable", "Meat that will restore some energy when eaten.", "meat"),
		new Item("Health Potion", 50, "Consumable", "A potion that will restore some health when drunk.", "potion"),
		new Item("Kobold Grease", 25, "Treasure", "Some kind of black, sticky liquid that came out of a kobold. Why did someone bottle this?", "junk"),
		new Item("Splint Mail", 75, "Treasure", "Heavy armor that might befit some kind of quaint warrior.", "junk"),
		new Item("Dragon's Tooth", 100, "Treasure", "The tooth of a mighty dragon. Perhaps it was lost to poor dental hygiene?", "junk"),
		new Item("Kip", 1, "Treasure", "Monies!", "monies")
	};
}
