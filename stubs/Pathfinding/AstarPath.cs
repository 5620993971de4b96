// Stand-in for the A* Pathfinding Project: the pathfinder component, its grid graph, nodes and list pool.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Pathfinding.Util;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;
	public AstarData astarData = new AstarData();

	public NavGraph[] graphs { get { return astarData.graphs; } }

	void Awake() { active = this; }

	public void Scan() { astarData.gridGraph.Scan(); }

	// Graph changes (Utils.ApplyNavArea) take effect at once: nothing is queued.
	public void FlushGraphUpdates() {}

	// Searches at once, on the caller's frame, then calls the path's callback.
	public static void StartPath(Path p, bool pushToFront = false)
	{
		p.Calculate(active.astarData.gridGraph);
		if (p.callback != null) p.callback(p);
	}
}

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);
	public delegate void GraphNodeDelegate(GraphNode node);
	public delegate bool GraphNodeDelegateCancelable(GraphNode node);

	// Millimetre position, as the library keeps node positions.
	public struct Int3
	{
		public int x, y, z;
		public Int3(Vector3 v) { x = (int)System.Math.Round(v.x * 1000); y = (int)System.Math.Round(v.y * 1000); z = (int)System.Math.Round(v.z * 1000); }
		public static explicit operator Vector3(Int3 i) { return new Vector3(i.x / 1000f, i.y / 1000f, i.z / 1000f); }
	}

	[System.Serializable]
	public class AstarData
	{
		public GridGraph gridGraph = new GridGraph();
		public NavGraph[] graphs { get { return new NavGraph[] { gridGraph }; } }
	}

	[System.Serializable]
	public abstract class NavGraph {}

	[System.Serializable]
	public class GraphCollision
	{
		public LayerMask heightMask; // ground: a node is walkable where a ray down hits it
		public LayerMask mask;       // obstacles: a collider of these layers over a node's cell blocks it
		public float diameter = 1;   // obstacle test square, in nodes
	}

	public abstract class GraphNode
	{
		public Int3 position;
		public Component unit; // the game's own field: the Unit occupying the node (Utils.ApplyNavArea)
		public bool Walkable { get; set; }
		public uint Penalty { get; set; }
		public abstract void GetConnections(GraphNodeDelegate del);
	}

	public class GridNode : GraphNode
	{
		internal GridGraph graph;
		internal int index, x, z;

		// The 4 walkable side neighbours of a walkable node.
		public override void GetConnections(GraphNodeDelegate del)
		{
			if (!Walkable) return;
			for (int d = 0; d < 4; d++)
			{
				int nx = x + (d == 0 ? 1 : d == 2 ? -1 : 0), nz = z + (d == 1 ? 1 : d == 3 ? -1 : 0);
				if (nx < 0 || nz < 0 || nx >= graph.width || nz >= graph.depth) continue;
				GridNode n = graph.nodes[nz * graph.width + nx];
				if (n.Walkable) del(n);
			}
		}
	}

	// Square nodes in the XZ plane, width x depth of them, centred on center; node (x, z) is nodes[z * width + x].
	[System.Serializable]
	public class GridGraph : NavGraph
	{
		public int width, depth;
		public float nodeSize = 1;
		public Vector3 center;
		public Vector2 size;
		public GraphCollision collision = new GraphCollision();
		[System.NonSerialized] public GridNode[] nodes;

		public int Width { get { return width; } set { width = value; } }
		public int Depth { get { return depth; } set { depth = value; } }

		public void UpdateSizeFromWidthDepth() { size = new Vector2(width * nodeSize, depth * nodeSize); }

		float OriginX { get { return center.x - width * nodeSize * .5f; } }
		float OriginZ { get { return center.z - depth * nodeSize * .5f; } }

		// Ground: a ray straight down from above meets the top of the highest heightMask collider box over the node
		// (the engine's colliders are boxes; testing them here spares a Physics.Raycast over every object per node).
		// Obstacles: an enabled mask collider whose box overlaps the node's square (diameter nodes wide) blocks it.
		public void Scan()
		{
			nodes = new GridNode[width * depth];
			var ground = new List<Bounds>();
			var obstacles = new List<Bounds>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				int bit = c.enabled ? 1 << c.gameObject.layer : 0;
				if ((bit & collision.heightMask) != 0) ground.Add(c.bounds);
				if ((bit & collision.mask) != 0) obstacles.Add(c.bounds);
			}
			float r = collision.diameter * nodeSize * .5f;
			for (int z = 0; z < depth; z++)
				for (int x = 0; x < width; x++)
				{
					var pos = new Vector3(OriginX + (x + .5f) * nodeSize, center.y, OriginZ + (z + .5f) * nodeSize);
					bool walkable = false;
					foreach (Bounds b in ground)
						if (System.Math.Abs(b.center.x - pos.x) <= b.extents.x && System.Math.Abs(b.center.z - pos.z) <= b.extents.z
							&& (!walkable || b.center.y + b.extents.y > pos.y)) { pos.y = b.center.y + b.extents.y; walkable = true; }
					foreach (Bounds b in obstacles)
						if (System.Math.Abs(b.center.x - pos.x) < b.extents.x + r && System.Math.Abs(b.center.z - pos.z) < b.extents.z + r)
							walkable = false;
					int i = z * width + x;
					nodes[i] = new GridNode { graph = this, index = i, x = x, z = z, position = new Int3(pos), Walkable = walkable };
				}
		}

		// Pooled list (release with ListPool<GraphNode>.Release) of the nodes whose position lies in b (XZ); null before a scan.
		public List<GraphNode> GetNodesInArea(Bounds b)
		{
			if (nodes == null) return null;
			List<GraphNode> list = ListPool<GraphNode>.Claim();
			int x0 = System.Math.Max(0, (int)System.Math.Ceiling((b.center.x - b.extents.x - OriginX) / nodeSize - .5f));
			int x1 = System.Math.Min(width - 1, (int)System.Math.Floor((b.center.x + b.extents.x - OriginX) / nodeSize - .5f));
			int z0 = System.Math.Max(0, (int)System.Math.Ceiling((b.center.z - b.extents.z - OriginZ) / nodeSize - .5f));
			int z1 = System.Math.Min(depth - 1, (int)System.Math.Floor((b.center.z + b.extents.z - OriginZ) / nodeSize - .5f));
			for (int z = z0; z <= z1; z++)
				for (int x = x0; x <= x1; x++)
					list.Add(nodes[z * width + x]);
			return list;
		}

		// Every node in index order until del returns false.
		public void GetNodes(GraphNodeDelegateCancelable del)
		{
			if (nodes == null) return;
			foreach (GridNode n in nodes)
				if (!del(n)) return;
		}

		// The node whose cell holds p, or null outside the grid.
		public GridNode NodeAt(Vector3 p)
		{
			if (nodes == null) return null;
			int x = (int)System.Math.Floor((p.x - OriginX) / nodeSize), z = (int)System.Math.Floor((p.z - OriginZ) / nodeSize);
			return x < 0 || z < 0 || x >= width || z >= depth ? null : nodes[z * width + x];
		}

		// The walkable node nearest to p (its own cell's node when walkable), of the given nodes only if any; null if none.
		public GridNode GetNearest(Vector3 p, HashSet<GraphNode> within = null)
		{
			GridNode best = NodeAt(p);
			if (best != null && best.Walkable && (within == null || within.Contains(best))) return best;
			best = null;
			float bestDist = float.MaxValue;
			if (nodes != null)
				foreach (GridNode n in nodes)
				{
					if (!n.Walkable || within != null && !within.Contains(n)) continue;
					Vector3 d = (Vector3)n.position - p;
					float dist = d.x * d.x + d.z * d.z;
					if (dist < bestDist) { bestDist = dist; best = n; }
				}
			return best;
		}
	}
}

namespace Pathfinding.Util
{
	public static class ListPool<T>
	{
		static readonly Stack<List<T>> pool = new Stack<List<T>>();
		public static List<T> Claim() { return pool.Count > 0 ? pool.Pop() : new List<T>(); }
		public static void Release(List<T> list) { list.Clear(); pool.Push(list); }
	}
}
