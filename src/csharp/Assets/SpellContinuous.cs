using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class SpellContinuous : SpellEffect
{
	public override string NAME() => "Continuous";

	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		scriptCharacter character = target.GetComponent<scriptCharacter>();
		string text = string.Empty;
		if ((bool)character)
		{
			character.AddCondition(new Condition(Proc, duration, strength, NAME(), Expiry));
			text = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(character.getNameProgressive(), " been affected by <color="), DamageColor()), ">"), NAME()), ".</color>");
		}
		PlayParticleEffect(target.transform);
		cbFunc.Call(new object[0]);
		return text;
	}

	protected virtual string Proc(int strength, scriptCharacter character)
	{
		PlayParticleEffect(character.transform);
		return "Poik poik!";
	}

	protected virtual string Expiry() => RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("<color=", DamageColor()), ">"), NAME()), "</color> has expired.");

	public virtual string DamageColor() => "#ff5555ff";
}
