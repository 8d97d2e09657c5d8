/*
 * Plain damage under its own name, keeping the base Physical type and factor 1.
 */
using System;

[Serializable]
public class SpellPhysical : SpellDamage
{
	public override string NAME() => "Physical Damage";
}
