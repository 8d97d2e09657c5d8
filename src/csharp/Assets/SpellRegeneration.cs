/*
 * Condition that heals its bearer every tick by strength divided by three, rounded up; for
 * example, strength 5 heals 2.
 */
using System;

[Serializable]
public class SpellRegeneration : SpellContinuous
{
	public override string NAME() => "Regeneration";

	protected override string Proc(int strength, scriptCharacter character)
	{
		PlayParticleEffect(character.transform);
		int amount = (strength + 2) / 3;
		// The message shows AdjustHealth's return value, not the requested amount.
		return character.getName() + (character.getName() != "You" ? " receives " : " receive ") + "<color=" + DamageColor() + ">" + character.AdjustHealth(amount) + " healing.</color>";
	}

	public override string DamageColor() => "#55ff55ff";
}
