/*
 * Finds a four-directional grid path for the object it is attached to with A*, counting each step
 * as 1 and using Manhattan distance as the estimate. FindPathTo rounds world x and z to cells and
 * expands nodes from an F-sorted open list until the target is taken from it or the list empties.
 * It then stores the route in Path, which NextPathNode hands out one cell at a time. Start must
 * have run first so the level creator, grid width and AI controller are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PathfindingNode
{
	public PathfindingNode parent;
	
	public int x;
	
	public int y;
	
	public int F;
	
	public int G;
	
	public int H;
	
	public bool closed;
	
	/// <summary>
	/// F is set to G + H here and recomputed only by NewParent.
	/// </summary>
	public PathfindingNode(PathfindingNode prnt, int ex, int wai, int jee, int eich)
	{
		parent = prnt;
		x = ex;
		y = wai;
		G = jee;
		H = eich;
		F = G + H;
	}
	
	public virtual Vector2 coords()
	{
		return new Vector2(x, y);
	}
	
	public virtual void NewParent(PathfindingNode prnt)
	{
		parent = prnt;
		G = parent.G + 1;
		F = G + H;
	}
}

[Serializable]
public class scriptPathfinder : MonoBehaviour
{
	public List<Vector3> Path;
	
	private scriptLevelCreate levelCreator;
	
	private int dim;
	
	private List<PathfindingNode> openList;
	
	private Dictionary<int, PathfindingNode> nodeRef;
	
	private PathfindingNode startNode;
	
	private PathfindingNode endNode;
	
	private scriptAIController ai;
	
	public virtual void Start()
	{
		var stepperObj = GameObject.Find("Stepper");
		if (stepperObj)
		{
			levelCreator = stepperObj.GetComponent<scriptLevelCreate>();
		}
		if ((levelCreator) && (!levelCreator.dontGenerate))
		{
			dim = levelCreator.getDim();
		}
		ai = GetComponent<scriptAIController>();
	}
	
	public virtual void FindPathTo(Vector3 targetPos)
	{
		Path = new List<Vector3>();
		openList = new List<PathfindingNode>();
		nodeRef = new Dictionary<int, PathfindingNode>();
		if (levelCreator == null)
		{
			return;
		}
		if (levelCreator.dontGenerate)
		{
			return;
		}
		startNode = new PathfindingNode(null, Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z), 0, 0);
		openList.Add(startNode);
		AddToRef(startNode);
		// The end node starts with G 1000, so reaching it by any route shorter than 1000 steps
		// re-parents it in AddOpenNode, which is also how it first enters the open list.
		endNode = new PathfindingNode(null, Mathf.RoundToInt(targetPos.x), Mathf.RoundToInt(targetPos.z), 1000, 0);
		AddToRef(endNode);
		do
		{
		}
		while (openList.Count > 0 && !ConsumeOpenNode());
		PathfindingNode path = null;
		if (endNode.parent != null)
		{
			path = endNode;
			// Walks parents back from the end, so Path holds the target cell but not the start
			// cell; if the target was never reached, Path stays empty.
			while (path != null && path != startNode)
			{
				Path.Insert(0, new Vector3(path.x, 0, path.y));
				path = path.parent;
			}
		}
	}
	
	public virtual Vector3 NextPathNode()
	{
		Vector3 answer;
		if (Path.Count == 0)
		{
			// With no steps left the current position is returned, so the caller stays where it
			// is.
			answer = transform.position;
		}
		else
		{
			answer = Path[0];
			Path.RemoveAt(0);
		}
		return answer;
	}
	
	private bool ConsumeOpenNode()
	{
		var node = openList[0];
		openList.RemoveAt(0);
		node.closed = true;
		if (node == endNode)
		{
			return true;
		}
		var dir = new Vector2(1, 0);
		for (var i = 0; i < 4; i++)
		{
			AddOpenNode(node.x + Mathf.RoundToInt(dir.x), node.y + Mathf.RoundToInt(dir.y), node);
			// Rotates the offset 90° each time: right, up, left, then down in x/z.
			dir = new Vector2(-dir.y, dir.x);
		}
		return false;
	}
	
	private void AddOpenNode(int x, int y, PathfindingNode parent)
	{
		// The target cell is accepted even when CanMoveTo rejects it.
		if (!CanMoveTo(x, y) && endNode.coords() != new Vector2(x, y))
		{
			return;
		}
		var node = GetNode(x, y);
		if (node == null)
		{
			node = new PathfindingNode(parent, x, y, parent.G + 1, Distance(new Vector2(x, y), endNode.coords()));
			AddToRef(node);
			AddSortedToOpen(node);
			return;
		}
		else
		{
			if (node.closed)
			{
				return;
			}
			else if (node.G > parent.G + 1)
			{
				node.NewParent(parent);
				openList.Remove(node);
				AddSortedToOpen(node);
			}
		}
	}
	
	private void AddSortedToOpen(PathfindingNode node)
	{
		var i = 0;
		while (i < openList.Count)
		{
			// An equal F is inserted ahead half the time, so ties are broken at random and equally
			// short routes can differ between calls.
			if ((openList[i].F > node.F) || ((openList[i].F == node.F) && (UnityEngine.Random.Range(0, 2) == 0)))
			{
				openList.Insert(i, node);
				return;
			}
			i++;
		}
		openList.Add(node);
	}
	
	private void AddToRef(PathfindingNode node)
	{
		// Keys stay distinct only while x lies in 0..dim-1.
		nodeRef[node.x + node.y * dim] = node;
	}
	
	private PathfindingNode GetNode(int x, int y)
	{
		return nodeRef.ContainsKey(x + y * dim) ? nodeRef[x + y * dim] : null;
	}
	
	private int Distance(Vector2 start, Vector2 end)
	{
		return Mathf.RoundToInt(System.Math.Abs(start.x - end.x) + System.Math.Abs(start.y - end.y));
	}
	
	private bool CanMoveTo(int x, int y)
	{
		// Cells the AI cannot see count as passable unless the map has a wall there; visible cells
		// defer to the level creator's own check.
		return !ai.CanSee(new Vector3(x, 0, y)) ? levelCreator.AtMapPos(x, y) != ObjectKeyNames.Wall : levelCreator.CanMoveTo(x, y);
	}
}
