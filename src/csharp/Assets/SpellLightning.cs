/*
 * Air-typed damage with a yellow message color.
 */
using System;

[Serializable]
public class SpellLightning : SpellDamage
{
	public override string NAME() => "Air Damage";

	protected override ElementalType DamageType() => ElementalType.Air;

	public override string DamageColor() => "#ffff55ff";
}
