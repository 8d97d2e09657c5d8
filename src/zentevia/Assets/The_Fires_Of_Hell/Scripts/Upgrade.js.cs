/*
 * Holds one upgrade's name, cost, description, key and the upgrade keys it depends on, plus an
 * enabled flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Upgrade
{
	public string name;
	public int cost;
	public string description;
	public Upgrades key;
	public Upgrades[] prerequisites;
	public bool enabled = true;
	
	/// <summary>
	/// Leaves key at its enum default and cost at -1.
	/// </summary>
	public Upgrade()
	{
		name = string.Empty;
		cost = -1;
		description = string.Empty;
		prerequisites = new Upgrades[0];
	}
	
	/// <summary>
	/// enabled keeps its true initialiser, and perqs is stored as the same array, not a copy.
	/// </summary>
	public Upgrade(string nam, int cos, string desc, Upgrades k, Upgrades[] perqs)
	{
		name = nam;
		cost = cos;
		description = desc;
		key = k;
		prerequisites = perqs;
	}
	
	public Upgrade(string nam, int cos, string desc, Upgrades k, Upgrades[] perqs, bool enab)
	{
		enabled = enab;
		name = nam;
		cost = cos;
		description = desc;
		key = k;
		prerequisites = perqs;
	}
}
