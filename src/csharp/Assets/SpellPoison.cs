/*
 * Condition that hurts its bearer every tick by strength divided by three, rounded up.
 */
using System;

[Serializable]
public class SpellPoison : SpellContinuous
{
	public override string NAME() => "Poison";

	protected override string Proc(int strength, scriptCharacter character)
	{
		PlayParticleEffect(character.transform);
		// Adding 2 before the integer division rounds up, so strength 4 deals 2 and strength 3
		// deals 1.
		int damage = (strength + 2) / 3;
		character.AdjustHealth(-damage);
		// The character named "You" gets "take" instead of "takes".
		return character.getName() + (character.getName() != "You" ? " takes " : " take ") + "<color=" + DamageColor() + ">" + damage + " poison damage.</color>";
	}

	public override string DamageColor() => "#cc55ccff";
}
