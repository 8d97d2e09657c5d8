/*
 * Fire-typed damage, shown in orange in messages.
 */
using System;

[Serializable]
public class SpellFire : SpellDamage
{
	public override string NAME() => "Fire Damage";

	protected override ElementalType DamageType() => ElementalType.Fire;

	public override string DamageColor() => "#ff8833ff";
}
