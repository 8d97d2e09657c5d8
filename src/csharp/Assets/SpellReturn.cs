/*
 * For a player-controlled target, calls UsedReturnSpell; for any other target, it runs the
 * callback instead. It then builds a "returning to town" message with grammar chosen by the
 * target's name.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class SpellReturn : SpellEffect
{
	public override string NAME() => "Return";

	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		PlayParticleEffect(target.transform, false);
		scriptPlayerController playerController = target.GetComponent<scriptPlayerController>();
		// The callback is invoked only when the target has no player controller.
		if (playerController)
		{
			playerController.UsedReturnSpell();
		}
		else
		{
			cbFunc.Call(new object[0]);
		}
		scriptCharacter character = target.GetComponent<scriptCharacter>();
		bool isPlayer = false;
		if (character)
		{
			// A character named "You" is treated as the player, which selects "You are".
			isPlayer = character.getName() == "You";
		}
		return (!isPlayer ? (!character ? target.name : character.getName()) + " is" : "You are") + " returning to town.";
	}
}
