/*
 * Damage with factor -1, so strength 7 raises health by 7 instead of lowering it.
 */
using System;

[Serializable]
public class SpellHeal : SpellDamage
{
	public override string NAME() => "Healing";

	protected override float DamageFactor() => base.DamageFactor() * -1f;

	public override string DamageColor() => "#55ff55ff";
}
