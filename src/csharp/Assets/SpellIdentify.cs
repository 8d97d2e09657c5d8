/*
 * Identifies a random property of the spell menu item chosen as target. The callback runs in both
 * branches before the message is built, and the name is read after identification.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class SpellIdentify : SpellEffect
{
	public override string NAME() => "Identify";

	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		scriptSpellMenuItem menuItem = target.GetComponent<scriptSpellMenuItem>();
		string result;
		if (menuItem)
		{
			menuItem.IdentifyRandom();
			cbFunc.Call(new object[0]);
			result = menuItem.getName() + " has been identified.";
		}
		else
		{
			cbFunc.Call(new object[0]);
			result = "A valid target was not selected.";
		}
		return result;
	}
}
