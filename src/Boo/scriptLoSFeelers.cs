using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class scriptLoSFeelers : MonoBehaviour
{
	public int visionDistance;

	public int visionCheckFidelity;

	private scriptLevelCreate levelCreator;

	private Dictionary<string, int> cachedLocs;

	public scriptLoSFeelers()
	{
		visionDistance = 7;
		visionCheckFidelity = 10;
		cachedLocs = new Dictionary<string, int>();
	}

	public virtual void Start()
	{
		GameObject val;
		val = GameObject.Find("Stepper");
		if (val != null)
		{
			levelCreator = val.GetComponent<scriptLevelCreate>();
		}
	}

	public virtual bool CheckVision()
	{
		int a;
		int b;
		int i;
		if ((bool)levelCreator && !levelCreator.dontGenerate && levelCreator.getState() == LevelCreatorState.Finished)
		{
			this.ResetDarkness();
			cachedLocs.Clear();
			a = Mathf.RoundToInt(transform.position.x);
			b = Mathf.RoundToInt(transform.position.z);
			i = -visionCheckFidelity;
			while (i <= visionCheckFidelity)
			{
				this.LookTo(a, b, a + i, b - visionCheckFidelity, visionDistance);
				this.LookTo(a, b, a + i, b + visionCheckFidelity, visionDistance);
				this.LookTo(a, b, a - visionCheckFidelity, b + i, visionDistance);
				this.LookTo(a, b, a + visionCheckFidelity, b + i, visionDistance);
				i++;
			}
			return true;
		}
		return false;
	}

	private void LookTo(int x0, int y0, int x1, int y1, int distance)
	{
		int num;
		int num2;
		int num3;
		int num4;
		int num5;
		int num6;
		int i;
		string text;
		if (!levelCreator)
		{
			return;
		}
		num = Mathf.Abs(x1 - x0);
		num2 = Mathf.Abs(y1 - y0);
		num3 = x0;
		num4 = y0;
		num5 = ((x1 <= x0) ? (-1) : 1);
		num6 = ((y1 <= y0) ? (-1) : 1);
		i = num - num2;
		num *= 2;
		num2 *= 2;
		for (int num7 = distance + 1; num7 > 0; num7--)
		{
			text = num3 + "-" + num4;
			if (!cachedLocs.ContainsKey(text))
			{
				cachedLocs.Add(text, levelCreator.PlayerSees(num3, num4) == ObjectKeyNames.Wall ? 1 : 0);
			}
			if (cachedLocs[text] == 1)
			{
				num7 = 0;
			}
			if (i > 0)
			{
				num3 += num5;
				i -= num2;
			}
			else
			{
				num4 += num6;
				i += num;
			}
		}
	}

	private void ResetDarkness()
	{
		string text;
		string[] array;
		foreach (string key in cachedLocs.Keys)
		{
			text = key;
			array = text.Split(new char[1]
			{
				"-"[0]
			});
			levelCreator.CantSee(UnityScript.Lang.UnityBuiltins.parseInt(array[0]), UnityScript.Lang.UnityBuiltins.parseInt(array[1]));
		}
	}
}
