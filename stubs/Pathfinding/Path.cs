// Stand-in for the A* Pathfinding Project: paths (A* search on the grid graph) and the game's funnel modifier.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public abstract class Path
	{
		public List<GraphNode> path = new List<GraphNode>();
		public List<Vector3> vectorPath = new List<Vector3>();
		public bool error;
		public OnPathDelegate callback;

		internal abstract void Calculate(GridGraph g);

		// A* over walkable nodes (4 neighbours, step cost nodeSize in mm plus the entered node's Penalty) from the
		// node nearest to start to the first reached of the nodes nearest to ends; returns that end's index or -1.
		// vectorPath: node positions, the first and last replaced by start / that end where they lie in those nodes.
		protected int Search(GridGraph g, Vector3 start, Vector3[] ends)
		{
			path.Clear();
			vectorPath.Clear();
			error = true;
			GridNode s = g.GetNearest(start);
			if (s == null) return -1;
			// As the library's default path constraint does, each end is the nearest node of the start's area.
			var area = new HashSet<GraphNode> { s };
			var todo = new Stack<GraphNode>(area);
			while (todo.Count > 0) todo.Pop().GetConnections(o => { if (area.Add(o)) todo.Push(o); });
			var targets = new GridNode[ends.Length];
			for (int i = 0; i < ends.Length; i++) targets[i] = g.GetNearest(ends[i], area);
			if (System.Array.TrueForAll(targets, t => t == null)) return -1;
			long step = (long)System.Math.Round(g.nodeSize * 1000);
			System.Func<GridNode, long> h = n => {
				long m = long.MaxValue;
				foreach (GridNode t in targets)
					if (t != null) m = System.Math.Min(m, (System.Math.Abs(t.x - n.x) + System.Math.Abs(t.z - n.z)) * step);
				return m;
			};
			var cost = new long[g.nodes.Length];
			var from = new GridNode[g.nodes.Length];
			for (int i = 0; i < cost.Length; i++) cost[i] = long.MaxValue;
			var open = new PriorityQueue<GridNode, long>();
			cost[s.index] = 0;
			open.Enqueue(s, h(s));
			GridNode cur;
			long f;
			while (open.TryDequeue(out cur, out f))
			{
				if (f > cost[cur.index] + h(cur)) continue; // stale entry
				int k = System.Array.IndexOf(targets, cur);
				if (k >= 0)
				{
					for (GridNode n = cur; n != null; n = from[n.index]) path.Add(n);
					path.Reverse();
					vectorPath.Add(g.NodeAt(start) == s ? start : (Vector3)s.position);
					for (int i = 1; i < path.Count - 1; i++) vectorPath.Add((Vector3)path[i].position);
					vectorPath.Add(g.NodeAt(ends[k]) == cur ? ends[k] : (Vector3)cur.position);
					error = false;
					return k;
				}
				GridNode c = cur;
				c.GetConnections(o => {
					var n = (GridNode)o;
					long nc = cost[c.index] + step + n.Penalty;
					if (nc < cost[n.index]) { cost[n.index] = nc; from[n.index] = c; open.Enqueue(n, nc + h(n)); }
				});
			}
			return -1;
		}

		// The point of the reached node's square nearest to p, at the node's height (the library's clamped end point).
		protected static Vector3 Clamp(GridGraph g, Vector3 p, GraphNode n)
		{
			Vector3 c = (Vector3)n.position;
			float r = g.nodeSize * .5f;
			return new Vector3(Mathf.Clamp(p.x, c.x - r, c.x + r), c.y, Mathf.Clamp(p.z, c.z - r, c.z + r));
		}
	}

	public class ABPath : Path
	{
		public Vector3 startPoint, endPoint;

		// The 4th flag is the game's copy's own; its only caller passes false (a plain path).
		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback, bool flag)
		{
			return new ABPath { startPoint = start, endPoint = end, callback = callback };
		}

		// endPoint becomes the end clamped into the node reached (the nearest one of the start's area).
		internal override void Calculate(GridGraph g) { if (Search(g, startPoint, new[] { endPoint }) >= 0) endPoint = Clamp(g, endPoint, path[path.Count - 1]); }
	}

	public class MultiTargetPath : ABPath
	{
		public Vector3[] targetPoints;
		public bool pathsForAll = true;
		public int chosenTarget = -1;

		// Searches for the target nearest by path cost (chosenTarget, -1 if none is reachable); path and vectorPath lead to it.
		// Only that one path is made, whatever pathsForAll says, and the per-target callbacks are not called.
		public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, OnPathDelegate[] callbackDelegates, OnPathDelegate callback = null)
		{
			return new MultiTargetPath { startPoint = start, targetPoints = targets, callback = callback };
		}

		internal override void Calculate(GridGraph g)
		{
			chosenTarget = Search(g, startPoint, targetPoints);
			if (chosenTarget >= 0) endPoint = Clamp(g, targetPoints[chosenTarget], path[path.Count - 1]);
		}
	}

	public static class Modify
	{
		// String-pulling in place: drops each point while the straight line from the last kept point to the next one
		// stays on walkable nodes that have no penalty or lie on the path itself (so walls avoided by the search stay avoided).
		public static void Funnel(Path p)
		{
			GridGraph g = AstarPath.active.astarData.gridGraph;
			List<Vector3> v = p.vectorPath;
			var onPath = new HashSet<GraphNode>(p.path);
			var kept = new List<Vector3> { v[0] };
			int a = 0;
			for (int j = 1; j < v.Count - 1; j++)
				if (!Clear(g, v[a], v[j + 1], onPath)) { kept.Add(v[j]); a = j; }
			kept.Add(v[v.Count - 1]);
			v.Clear();
			v.AddRange(kept);
		}

		static bool Clear(GridGraph g, Vector3 a, Vector3 b, HashSet<GraphNode> onPath)
		{
			Vector3 d = b - a;
			int steps = (int)(System.Math.Sqrt(d.x * d.x + d.z * d.z) / (g.nodeSize * .2f)) + 1;
			for (int i = 0; i <= steps; i++)
			{
				GridNode n = g.NodeAt(a + d * ((float)i / steps));
				if (n == null || !n.Walkable || (n.Penalty != 0 && !onPath.Contains(n))) return false;
			}
			return true;
		}
	}
}
