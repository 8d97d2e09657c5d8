using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Boo.Lang.Runtime;
using UnityScript.Lang;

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
		var stepperObj/* of GameObject */ = GameObject.Find("Stepper");
		if (stepperObj/* of GameObject */)
		{
			levelCreator = stepperObj/* of GameObject */.GetComponent<scriptLevelCreate>();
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
		endNode = new PathfindingNode(null, Mathf.RoundToInt(targetPos.x), Mathf.RoundToInt(targetPos.z), 1000, 0);
		AddToRef(endNode);
		do
		{
		}
		while (openList.Count > 0 && !ConsumeOpenNode());
		PathfindingNode path/* of PathfindingNode */ = null;
		if (endNode.parent != null)
		{
			path/* of PathfindingNode */ = endNode;
			while (path/* of PathfindingNode */ != null && path/* of PathfindingNode */ != startNode)
			{
				Path.Insert(0, new Vector3(path/* of PathfindingNode */.x, 0, path/* of PathfindingNode */.y));
				path/* of PathfindingNode */ = path/* of PathfindingNode */.parent;
			}
		}
	}
	
	public virtual Vector3 NextPathNode()
	{
		Vector3 answer/* of Vector3 */;
		if (Path.Count == 0)
		{
			answer/* of Vector3 */ = transform.position;
		}
		else
		{
			answer/* of Vector3 */ = Path[0];
			Path.RemoveAt(0);
		}
		return answer/* of Vector3 */;
	}
	
	private bool ConsumeOpenNode()
	{
		var node/* of PathfindingNode */ = openList[0];
		openList.RemoveAt(0);
		node/* of PathfindingNode */.closed = true;
		if (node/* of PathfindingNode */ == endNode)
		{
			return true;
		}
		var dir/* of Vector2 */ = new Vector2(1, 0);
		for (var i/* of int */ = 0; i/* of int */ < 4; i/* of int */++)
		{
			AddOpenNode(node/* of PathfindingNode */.x + Mathf.RoundToInt(dir.x), node/* of PathfindingNode */.y + Mathf.RoundToInt(dir.y), node/* of PathfindingNode */);
			dir/* of Vector2 */ = new Vector3(-dir.y, dir.x);
		}
		return false;
	}
	
	private void AddOpenNode(int x/* of int */, int y/* of int */, PathfindingNode parent/* of PathfindingNode */)
	{
		if (!CanMoveTo(x/* of int */, y/* of int */) && endNode.coords() != new Vector2(x/* of int */, y/* of int */))
		{
			return;
		}
		var node/* of PathfindingNode */ = GetNode(x/* of int */, y/* of int */);
		if (node/* of PathfindingNode */ == null)
		{
			node/* of PathfindingNode */ = new PathfindingNode(parent/* of PathfindingNode */, x/* of int */, y/* of int */, parent/* of PathfindingNode */.G + 1, Distance(new Vector2(x/* of int */, y/* of int */), endNode.coords()));
			AddToRef(node/* of PathfindingNode */);
			AddSortedToOpen(node/* of PathfindingNode */);
			return;
		}
		else
		{
			if (node/* of PathfindingNode */.closed)
			{
				return;
			}
			else if (node/* of PathfindingNode */.G > parent/* of PathfindingNode */.G + 1)
			{
				node/* of PathfindingNode */.NewParent(parent/* of PathfindingNode */);
				openList.Remove(node/* of PathfindingNode */);
				AddSortedToOpen(node/* of PathfindingNode */);
			}
		}
	}
	
	private void AddSortedToOpen(PathfindingNode node/* of PathfindingNode */)
	{
		var i/* of int */ = 0;
		while (i/* of int */ < openList.Count)
		{
			if ((openList[i/* of int */].F > node/* of PathfindingNode */.F) || ((openList[i/* of int */].F == node/* of PathfindingNode */.F) && (UnityEngine.Random.Range(0, 2) == 0)))
			{
				openList.Insert(i/* of int */, node/* of PathfindingNode */);
				return;
			}
			i/* of int */++;
		}
		openList.Add(node/* of PathfindingNode */);
	}
	
	private void AddToRef(PathfindingNode node/* of PathfindingNode */)
	{
		nodeRef[node/* of PathfindingNode */.x + node/* of PathfindingNode */.y * dim] = node/* of PathfindingNode */;
	}
	
	private PathfindingNode GetNode(int x/* of int */, int y/* of int */)
	{
		return nodeRef.ContainsKey(x/* of int */ + y/* of int */ * dim) ? nodeRef[x/* of int */ + y/* of int */ * dim] : null;
	}
	
	private int Distance(Vector2 start/* of Vector2 */, Vector2 end/* of Vector2 */)
	{
		return Mathf.RoundToInt(System.Math.Abs(start/* of Vector2 */.x - end/* of Vector2 */.x) + System.Math.Abs(start/* of Vector2 */.y - end/* of Vector2 */.y));
	}
	
	private bool CanMoveTo(int x/* of int */, int y/* of int */)
	{
		return !ai.CanSee(new Vector3(x/* of int */, 0, y/* of int */)) ? levelCreator.AtMapPos(x/* of int */, y/* of int */) != ObjectKeyNames.Wall : levelCreator.CanMoveTo(x/* of int */, y/* of int */);
	}
}
