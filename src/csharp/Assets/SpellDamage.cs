/*
 * Applies an instant health change scaled by DamageFactor and tagged with DamageType. Subclasses
 * override these, along with the color and name, to make elemental, healing and energy variants.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class SpellDamage : SpellEffect
{
	public override string NAME() => "Damage";

	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		PlayParticleEffect(target.transform);
		int damage = DealDamage(strength, target);
		scriptCharacter character = target.GetComponent<scriptCharacter>();
		cbFunc.Call(new object[0]);
		// The absolute amount is printed, so the message never shows a sign.
		return (!character ? target.name + " has" : character.getNameProgressive()) + " received <color=" + DamageColor() + ">" + Mathf.Abs(damage).ToString() + " " + NAME() + "</color>";
	}

	protected virtual int DealDamage(int strength, GameObject target)
	{
		scriptCharacter character = target.GetComponent<scriptCharacter>();
		// Dividing by min(|x|, 1) leaves x unchanged whenever |x| ≥ 1. Strength 7 with factor 1
		// calls AdjustHealth(-7); with factor -1 it calls AdjustHealth(7). Non-character targets
		// just report the strength.
		return !character ? strength : character.AdjustHealth((int)(DamageFactor() * -strength / Mathf.Min(Mathf.Abs(DamageFactor() * -strength), 1f)), DamageType());
	}

	protected virtual float DamageFactor() => 1f;

	protected virtual ElementalType DamageType() => ElementalType.Physical;

	public virtual string DamageColor() => "#ff5555ff";

	protected virtual float ParticleDamageDelay() => 0f;
}
