/*
 * Earth-typed damage with a brown message color and a ParticleDamageDelay of 0.5.
 */
using System;

[Serializable]
public class SpellEarth : SpellDamage
{
	public override string NAME() => "Earth Damage";

	protected override ElementalType DamageType() => ElementalType.Earth;

	protected override float ParticleDamageDelay() => 0.5f;

	public override string DamageColor() => "#a46c35ff";
}
