/*
 * Recomputes which grid cells the holder can see by casting rays from its rounded position toward
 * every cell on a square ring, stopping each ray at the first wall. CheckVision first has the
 * level creator darken every cell cached last time, then clears the cache and recasts. LookTo
 * queries each cell once through PlayerSees and caches whether it is a wall. Work happens only
 * once the Stepper object's level creator reports Finished, and the return value says whether it
 * ran.
 */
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
		GameObject stepperObject;
		stepperObject = GameObject.Find("Stepper");
		if (stepperObject != null)
		{
			levelCreator = stepperObject.GetComponent<scriptLevelCreate>();
		}
	}

	public virtual bool CheckVision()
	{
		int a;
		int b;
		int i;
		if (levelCreator && !levelCreator.dontGenerate && levelCreator.getState() == LevelCreatorState.Finished)
		{
			this.ResetDarkness();
			cachedLocs.Clear();
			a = Mathf.RoundToInt(transform.position.x);
			b = Mathf.RoundToInt(transform.position.z);
			// With fidelity 10 the ring is the border of a 21x21 square, giving 84 rays (corners
			// repeat); each ray still walks at most visionDistance+1 cells.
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
		int dx;
		int dy;
		int x;
		int y;
		int stepX;
		int stepY;
		int error;
		string key;
		if (!levelCreator)
		{
			return;
		}
		dx = Mathf.Abs(x1 - x0);
		dy = Mathf.Abs(y1 - y0);
		x = x0;
		y = y0;
		stepX = ((x1 <= x0) ? (-1) : 1);
		stepY = ((y1 <= y0) ? (-1) : 1);
		// Integer Bresenham-style stepping: the sign of error picks whether the next step moves in
		// x or in y, never both, and doubled deltas avoid fractions.
		error = dx - dy;
		dx *= 2;
		dy *= 2;
		for (int stepsLeft = distance + 1; stepsLeft > 0; stepsLeft--)
		{
			// The "x-y" key is split on '-' by ResetDarkness to recover the coordinates.
			key = x + "-" + y;
			if (!cachedLocs.ContainsKey(key))
			{
				cachedLocs.Add(key, levelCreator.PlayerSees(x, y) == ObjectKeyNames.Wall ? 1 : 0);
			}
			if (cachedLocs[key] == 1)
			{
				// The wall cell itself is included, but the ray stops after it.
				stepsLeft = 0;
			}
			if (error > 0)
			{
				x += stepX;
				error -= dy;
			}
			else
			{
				y += stepY;
				error += dx;
			}
		}
	}

	private void ResetDarkness()
	{
		string[] coords;
		foreach (string key in cachedLocs.Keys)
		{
			coords = key.Split('-');
			levelCreator.CantSee(UnityScript.Lang.UnityBuiltins.parseInt(coords[0]), UnityScript.Lang.UnityBuiltins.parseInt(coords[1]));
		}
	}
}
