/*
 * Drains a wizard's energy instead of health, five points per point of strength, so strength 4
 * calls AdjustEnergy(-20). Non-wizards report the strength unchanged.
 */
using System;

[Serializable]
public class SpellFatigue : SpellDamage
{
	public override string NAME() => "Energy Damage";

	protected override int DealDamage(int strength, UnityEngine.GameObject target)
	{
		scriptWizard wizard = target.GetComponent<scriptWizard>();
		return !wizard ? strength : wizard.AdjustEnergy((int)(DamageFactor() * -strength));
	}

	protected override float DamageFactor() => base.DamageFactor() * 5f;
}
