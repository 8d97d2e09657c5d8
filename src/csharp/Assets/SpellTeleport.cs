/*
 * Passes ten times the strength to TeleportRandom on a target with an active-object component; for
 * example, strength 3 passes 30. It plays two particle effects with different flags.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class SpellTeleport : SpellEffect
{
	public override string NAME() => "Teleport";

	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		PlayParticleEffect(target.transform, false);
		PlayParticleEffect(target.transform);
		scriptActiveObject activeObject = target.GetComponent<scriptActiveObject>();
		if (activeObject)
		{
			activeObject.TeleportRandom(strength * 10);
		}
		scriptCharacter character = target.GetComponent<scriptCharacter>();
		// The callback always runs, even when the target had no active-object component and
		// nothing moved.
		cbFunc.Call(new object[0]);
		return (!character ? target.name + " has" : character.getNameProgressive()) + " teleported";
	}
}
