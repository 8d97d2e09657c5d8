/*
 * Holds the display data for one catalogue entry and loads its sprite through a static, name-keyed
 * cache shared by every Item. As a result, each sprite path is loaded from Resources at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Item
{
	public string name;

	public int cost;

	public string category;

	public string description;

	public Sprite sprite;

	[NonSerialized]
	private static Dictionary<string, Sprite> SpriteCatalogue;

	public Item()
	{
		name = string.Empty;
		cost = -1;
		category = string.Empty;
		description = string.Empty;
	}

	public Item(string nam, int cos, string cat, string desc, string spriteName)
	{
		name = nam;
		cost = cos;
		category = cat;
		description = desc;
		sprite = GetSprite(spriteName);
	}

	private Sprite GetSprite(string spriteName)
	{
		if (SpriteCatalogue == null)
		{
			SpriteCatalogue = new Dictionary<string, Sprite>();
		}
		if (!SpriteCatalogue.ContainsKey(spriteName))
		{
			// Only the first sprite found under Items/<name> is kept.
			Sprite[] sprites = Resources.LoadAll<Sprite>("Items/" + spriteName);
			if (sprites.Length > 0)
			{
				SpriteCatalogue[spriteName] = sprites[0];
			}
			else
			{
				MonoBehaviour.print("No sprites loaded! Items/" + spriteName);
				// Misses are cached as null too, so the warning prints once per name and later
				// lookups return null without reloading.
				SpriteCatalogue[spriteName] = null;
			}
		}
		return SpriteCatalogue[spriteName];
	}
}
