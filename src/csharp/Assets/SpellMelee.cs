/*
 * Same name and behaviour as SpellPhysical; only the type differs.
 */
using System;

[Serializable]
public class SpellMelee : SpellPhysical
{
	public override string NAME() => "Physical Damage";
}
