/*
 * Ice-typed damage with a pale blue message color.
 */
using System;

[Serializable]
public class SpellIce : SpellDamage
{
	public override string NAME() => "Ice Damage";

	protected override ElementalType DamageType() => ElementalType.Ice;

	public override string DamageColor() => "#9999ffff";
}
