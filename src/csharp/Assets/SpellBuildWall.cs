/*
 * Turns a targeted empty map cell into a wall. It uses the level creator found on the inherited
 * stepper object, which is cached in a static field on first use.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class SpellBuildWall : SpellEffect
{
	[NonSerialized]
	private static scriptLevelCreate levelCreator;

	public override string NAME() => "Wall";

	public static scriptLevelCreate GetLevelCreator()
	{
		// Unity's bool conversion is false for null or destroyed objects, so a destroyed creator
		// is looked up again.
		if (levelCreator)
		{
			return levelCreator;
		}
		if (!stepper)
		{
			return null;
		}
		return levelCreator = stepper.GetComponent<scriptLevelCreate>();
	}

	/// <summary>
	/// Object targets get no wall; only the callback runs.
	/// </summary>
	public override string Affect(int strength, GameObject target, ICallable cbFunc, int duration)
	{
		cbFunc.Call(new object[0]);
		return null;
	}

	public override string Affect(int strength, Vector3 targetPos, ICallable cbFunc, int duration)
	{
		PlayParticleEffectAt(targetPos);
		scriptLevelCreate creator = GetLevelCreator();
		// The world position is rounded to map cells, so x 3.6, z 1.2 becomes cell (4, 1).
		int x = Mathf.RoundToInt(targetPos.x);
		int z = Mathf.RoundToInt(targetPos.z);
		string result = null;
		// Only a Blank cell with no moving object on it becomes a wall. Otherwise the result stays
		// null, but the callback still runs.
		if (creator && creator.AtMapPos(x, z) == ObjectKeyNames.Blank && creator.getLevelMovingObject(x, z) == null)
		{
			creator.SetAtMapPos(x, z, ObjectKeyNames.Wall, null);
			result = "A wall has been built.";
		}
		cbFunc.Call(new object[0]);
		return result;
	}

	public override bool TargetsEmpty() => true;
}
