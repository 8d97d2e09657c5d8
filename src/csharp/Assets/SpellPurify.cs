/*
 * Passes the strength to the character's PurifyConditions and adds a note to the message when that
 * call returns false. Non-character targets get only the particle effect and the purified message.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class SpellPurify : SpellEffect
{
	public override string NAME() => "Purify";

	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		PlayParticleEffect(target.transform);
		string suffix = string.Empty;
		scriptCharacter character = target.GetComponent<scriptCharacter>();
		if (character && !character.PurifyConditions(strength))
		{
			suffix = ", but not all conditions could be removed";
		}
		cbFunc.Call(new object[0]);
		return (!character ? target.name + " has" : character.getNameProgressive()) + " been <color=#ffffffff>purified</color>" + suffix + ".";
	}
}
