/*
 * Applies a lasting condition instead of an instant effect. Affect attaches a Condition whose tick
 * and expiry callbacks are this object's virtual Proc and Expiry, so subclasses such as
 * SpellPoison and SpellRegeneration override only those.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class SpellContinuous : SpellEffect
{
	public override string NAME() => "Continuous";

	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		scriptCharacter character = target.GetComponent<scriptCharacter>();
		string message = string.Empty;
		if (character)
		{
			// The condition is named by NAME() and uses the spell's duration and strength.
			// Non-character targets get only the particle effect and an empty message.
			character.AddCondition(new Condition(Proc, duration, strength, NAME(), Expiry));
			message = character.getNameProgressive() + " been affected by <color=" + DamageColor() + ">" + NAME() + ".</color>";
		}
		PlayParticleEffect(target.transform);
		cbFunc.Call(new object[0]);
		return message;
	}

	protected virtual string Proc(int strength, scriptCharacter character)
	{
		PlayParticleEffect(character.transform);
		return "Poik poik!";
	}

	protected virtual string Expiry() => "<color=" + DamageColor() + ">" + NAME() + "</color> has expired.";

	public virtual string DamageColor() => "#ff5555ff";
}
