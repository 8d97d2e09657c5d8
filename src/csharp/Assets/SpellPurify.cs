using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class SpellPurify : SpellEffect
{
	public override string NAME() => "Purify";

	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		PlayParticleEffect(target.transform);
		string text = string.Empty;
		scriptCharacter character = target.GetComponent<scriptCharacter>();
		if ((bool)character && !character.PurifyConditions(strength))
		{
			text = ", but not all conditions could be removed";
		}
		cbFunc.Call(new object[0]);
		return RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(!(bool)character ? RuntimeServices.op_Addition(target.name, " has") : character.getNameProgressive(), " been <color=#ffffffff>purified</color>"), text), ".");
	}
}
