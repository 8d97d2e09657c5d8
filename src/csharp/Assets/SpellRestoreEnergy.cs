/*
 * Factor 5 × -2 = -10 turns the drain into a gain, so strength 3 calls AdjustEnergy(30).
 */
using System;

[Serializable]
public class SpellRestoreEnergy : SpellFatigue
{
	public override string NAME() => "Energy";

	protected override float DamageFactor() => base.DamageFactor() * -2f;

	public override string DamageColor() => "#5555ffff";
}
