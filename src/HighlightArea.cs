/*
 * Draws a flat mesh over blocked cells of the first A* Pathfinding graph that lie next to walkable
 * ground, and fades it in and out. Start waits for the end of the frame, then Rebuild clears the
 * buffers and walks the graph's nodes; OnNodesReceived collects them and, once all are in, starts
 * CreateMesh. CreateMesh marks the cells to highlight and covers them greedily with square quads
 * through BuildMaxPlane, MarkCompletion and AddPlane. It then loads the result into the shared
 * mesh and collider and deactivates the object. Show and Hide fade the material's _TintColor
 * through LerpHighlightColor, and the B key rebuilds.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class HighlightArea : MonoBehaviour
{


	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it refers to the last HighlightArea that woke.
	/// </summary>
	public static HighlightArea instance;

	/// <summary>
	/// Reach around each cell, in nodes: the query box is (1 + radius) nodes wide on every axis.
	/// </summary>
	public int radius = 1;
	/// <summary>
	/// Width, in nodes, of the strips AddBorderPlanes lays around the grid.
	/// </summary>
	public int border = 30;

	/// <summary>
	/// Filled by OnNodesReceived in callback order; CreateMesh reads it as row-major, at index x +
	/// y * width.
	/// </summary>
	List<GraphNode> nodeList = new List<GraphNode>();
	float nodeSize;
	float nodeHalfSize;
	/// <summary>
	/// Node count to wait for; the mesh is built once nodeList reaches it. It is zero when the
	/// graph holds no nodes, and then the callback never fires and no mesh is built.
	/// </summary>
	int nodesCount;
	Mesh m_Mesh;
	Vector3[] normals;
	Vector4[] tangents;
	/// <summary>
	/// Quad data gathered by the plane builders, four vertices, four UVs and six indices per quad,
	/// then copied into m_Mesh.
	/// </summary>
	List<Vector3> vertices = new List<Vector3>();
	List<Vector2> uvs = new List<Vector2>();
	List<int> triangles = new List<int>();
	GridGraph gridGraph;
	private Bounds bounds;
	private Vector3 radiusBoundsSize;
	private List<GraphNode> nodesInArea;
	/// <summary>
	/// Per-cell grids indexed [x, y] over graph width and depth: the node, whether it is
	/// highlighted, and whether a plane already covers it.
	/// </summary>
	GraphNode[,] nodes;
	bool[,] highlight;
	bool[,] done;

	/// <summary>
	/// Side, in cells, of the square BuildMaxPlane last grew; written by it and read right after.
	/// </summary>
	int planeSize;

	MeshCollider meshCollider;
	MeshRenderer meshRenderer;

	/// <summary>
	/// Creates a dynamic mesh shared by the filter and the collider; a MeshCollider is expected on
	/// this object as well.
	/// </summary>
	void Awake()
	{
		instance = this;
		m_Mesh = new Mesh();
		m_Mesh.MarkDynamic();
		meshRenderer = GetComponent<MeshRenderer>();
		GetComponent<MeshFilter>().sharedMesh = m_Mesh;
		meshCollider = GetComponent<MeshCollider>();
		meshCollider.sharedMesh = m_Mesh;
	}

	IEnumerator Start()
	{
		yield return new WaitForEndOfFrame();
		Rebuild();
		// The tint starts clear, so the built area is invisible until Show.
		meshRenderer.material.SetColor("_TintColor", Color.clear);
	}

	void OnDestroy()
	{
		instance = null;
	}

	public void Show()
	{
		// The object is activated first because a coroutine cannot start on an inactive object.
		gameObject.SetActive(true);
		StopCoroutine("LerpHighlightColor");
		StartCoroutine("LerpHighlightColor", .5f);
	}

	public void Hide()
	{
		StopCoroutine("LerpHighlightColor");
		// Fades only while active; the coroutine turns the object off once the weight reaches
		// zero.
		if (gameObject.activeInHierarchy)
			StartCoroutine("LerpHighlightColor", 0);
	}

	/// <summary>
	/// The weight rises at 2 per second and falls at 1 per second, clamped so it lands exactly on
	/// the target and the loop ends. Example: 0 to 0.5 takes about 0.25 s, 0.5 back to 0 about 0.5
	/// s. The tint is white scaled by the weight, and its alpha is read back as the starting
	/// weight.
	/// </summary>
	IEnumerator LerpHighlightColor(float targetWeight)
	{
		float currentWeight = meshRenderer.material.GetColor("_TintColor").a;
		
		while (currentWeight!=targetWeight)
		{
			currentWeight = targetWeight > currentWeight ? Mathf.Clamp(currentWeight + (Time.deltaTime * 2), 0, targetWeight) : Mathf.Clamp(currentWeight - Time.deltaTime, targetWeight, 1);
			meshRenderer.material.SetColor("_TintColor", Color.Lerp(Color.clear, Color.white, currentWeight));
			yield return null;
		}

		if (targetWeight == 0)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Resets every buffer and reads the grid's size; the mesh build itself starts from
	/// OnNodesReceived once every node has been received.
	/// </summary>
	public void Rebuild()
	{
		vertices.Clear();
		uvs.Clear();
		triangles.Clear();
		nodeList.Clear();
		gridGraph = AstarPath.active.graphs[0] as GridGraph;
		nodesCount = gridGraph.nodes!=null ? gridGraph.nodes.Length : 0;
		nodeSize = gridGraph.nodeSize;
		nodeHalfSize = nodeSize*.5f;
		// Example: nodeSize 1 and radius 1 give a 2 × 2 × 2 query box centered on each node.
		radiusBoundsSize = new Vector3(nodeSize, nodeSize, nodeSize)*(1+radius);
		gridGraph.GetNodes(OnNodesReceived);
	}

	public void Refresh()
	{

	}

	void BuildNormals()
	{
		normals = new Vector3[vertices.Count];
		for (int i = 0; i < normals.Length; i++)
		{
			// The mesh is flat at y = 0, so every normal is straight up.
			normals[i] = Vector3.up;
		}
	}

	void BuildTangents()
	{
		tangents = new Vector4[vertices.Count];
		for (int i = 0; i < normals.Length; i++)
		{

		}
	}

	bool OnNodesReceived(GraphNode node)
	{
		// When nodeList reaches nodesCount, CreateMesh starts.
		nodeList.Add(node);
		if (nodeList.Count == nodesCount)
		{
			StartCoroutine(CreateMesh());
		}
		return true;
	}

	/// <summary>
	/// Runs in three passes separated by yields, so the work is spread over frames.
	/// </summary>
	IEnumerator CreateMesh()
	{
		nodes = new GraphNode[gridGraph.width, gridGraph.depth];
		highlight = new bool[gridGraph.width, gridGraph.depth];
		done = new bool[gridGraph.width, gridGraph.depth];
		for (int y = 0; y < gridGraph.depth; y++)
		{
			for (int x = 0; x < gridGraph.width; x++)
			{
				highlight[x, y] = false;
				done[x, y] = false;
				// Relies on nodeList being row-major and width × depth long.
				nodes[x, y] = nodeList[x + (y * gridGraph.width)];
				bounds = new Bounds((Vector3)nodes[x, y].position, radiusBoundsSize);
				nodesInArea = gridGraph.GetNodesInArea(bounds);
				// A cell is highlighted when it is unwalkable and any node in its query box is
				// walkable, so the highlight traces blocked ground bordering open ground.
				if (!nodes[x, y].Walkable)
				{
					for (int i = 0; i < nodesInArea.Count; i++)
					{
						if (nodesInArea[i].Walkable)
						{
							highlight[x, y] = true;
						}
					}
				}
			}
		}

		yield return null;

		// Greedy cover: scanning rows from the low corner, each uncovered highlighted cell starts
		// the largest square that fits there.
		for (int y = 0; y < gridGraph.depth; y++)
		{
			for (int x = 0; x < gridGraph.width; x++)
			{
				if (highlight[x, y] && !done[x, y])
				{
					BuildMaxPlane(x, y);
				}
			}
		}

		yield return null;

		// Cleared first, so the old triangles never point past a shorter new vertex list.
		m_Mesh.Clear();
		m_Mesh.vertices = vertices.ToArray();
		m_Mesh.uv = uvs.ToArray();
		m_Mesh.SetTriangles(triangles.ToArray(), 0);
		m_Mesh.Optimize();
		m_Mesh.RecalculateBounds();
		// Clearing sharedMesh first makes the collider take the changed mesh again rather than
		// keeping its old shape.
		meshCollider.sharedMesh = null;
		meshCollider.sharedMesh = m_Mesh;
		// The highlight stays hidden until Show is called.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Grows a square from (x, y) one ring at a time: each step checks the column at x + planeSize
	/// over the current rows, then the row at y + planeSize; it grows only while every checked cell
	/// is highlighted and not done. The while bound keeps both indices inside the grid. Example: a
	/// 3×3 highlighted block at (0, 0) in a larger grid grows 1, 2, 3, then column 3 fails and a
	/// 3×3 plane is added.
	/// </summary>
	void BuildMaxPlane(int x, int y)
	{
		bool canGrow = true;
		planeSize = 1;
		while ((x + planeSize - 1 < highlight.GetLength(0) - 1) && (y + planeSize - 1 < highlight.GetLength(1) - 1))
		{
			for (int i = y; i < y + planeSize; i++)
			{
				if (!highlight[x + planeSize, i] || done[x + planeSize, i])
				{
					canGrow = false;
					break;
				}
			}
			if (!canGrow)
				break;
			// The new row runs one cell further, to take in the corner cell as well.
			for (int i = x; i <= x + planeSize; i++)
			{
				if (!highlight[i, y + planeSize] || done[i, y + planeSize])
				{
					canGrow = false;
					break;
				}
			}
			if (!canGrow)
				break;
			planeSize++;
		}
		// Marking before emitting makes later scans skip these cells.
		MarkCompletion(x, y, planeSize);
		if(planeSize==1)
		AddPlane((Vector3)nodes[x, y].position);
		else
			AddPlane((Vector3)nodes[x, y].position, planeSize);
	}

	void MarkCompletion(int x, int y, int size)
	{
		for (int j = y; j < y + size; j++)
		{
			for (int i = x; i < x + size; i++)
			{
				done[i, j] = true;
			}
		}
	}

	/// <summary>
	/// Four quads framing the grid, offset from nodePosition in whole nodes: strips below and above
	/// spanning the width plus border on each side, and strips left and right spanning the depth.
	/// Their UVs count nodes, so a texture repeats once per node.
	/// </summary>
	void AddBorderPlanes(Vector3 nodePosition)
	{
		int firstVertex = vertices.Count;

			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z + nodeHalfSize - border * nodeSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width + border) * nodeSize, 0, nodePosition.z + nodeHalfSize - border * nodeSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width + border) * nodeSize, 0, nodePosition.z - nodeHalfSize));

			float uvx = (border * 2 + gridGraph.width);
			float uvy = (border - 1);
			uvs.Add(new Vector2(0, 0));
			uvs.Add(new Vector2(uvx, 0));
			uvs.Add(new Vector2(0, uvy));
			uvs.Add(new Vector2(uvx, uvy));

			triangles.Add(firstVertex);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 1);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 3);
			triangles.Add(firstVertex + 1);
		firstVertex = vertices.Count;
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width + border) * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - border * nodeSize, 0, nodePosition.z + nodeHalfSize + (border + gridGraph.depth) * nodeSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (gridGraph.width + border) * nodeSize, 0, nodePosition.z + nodeHalfSize + (border + gridGraph.depth) * nodeSize));

			uvx = (border * 2 + gridGraph.width);
			uvy = (border - 1);
			uvs.Add(new Vector2(0, 0));
			uvs.Add(new Vector2(uvx, 0));
			uvs.Add(new Vector2(0, uvy));
			uvs.Add(new Vector2(uvx, uvy));

			triangles.Add(firstVertex);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 1);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 3);
			triangles.Add(firstVertex + 1);
		firstVertex = vertices.Count;
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - (border) * nodeSize, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize - (border) * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));

			uvx = (border - 1);
			uvy = (gridGraph.depth);
			uvs.Add(new Vector2(0, 0));
			uvs.Add(new Vector2(uvx, 0));
			uvs.Add(new Vector2(0, uvy));
			uvs.Add(new Vector2(uvx, uvy));

			triangles.Add(firstVertex);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 1);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 3);
			triangles.Add(firstVertex + 1);

		firstVertex = vertices.Count;
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + gridGraph.width * nodeSize, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (border + gridGraph.width) * nodeSize, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + gridGraph.width * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize + (border + gridGraph.width) * nodeSize, 0, nodePosition.z - nodeHalfSize + (gridGraph.depth) * nodeSize));

			uvx = (border - 1);
			uvy = (gridGraph.depth);
			uvs.Add(new Vector2(0, 0));
			uvs.Add(new Vector2(uvx, 0));
			uvs.Add(new Vector2(0, uvy));
			uvs.Add(new Vector2(uvx, uvy));

			triangles.Add(firstVertex);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 1);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 3);
			triangles.Add(firstVertex + 1);
	}

	/// <summary>
	/// Covers planeSize × planeSize cells from the given cell's low corner; offset pushes the far
	/// edges out. Example: nodeSize 1, planeSize 3 at (0, 0) spans -0.5 to 2.5. UVs run 0 to
	/// planeSize, matching the one-per-cell repeat of single-cell planes.
	/// </summary>
	void AddPlane(Vector3 nodePosition, int planeSize)
	{
		int firstVertex = vertices.Count;

		float offset = nodeSize * (planeSize - 1);
		int size = 1 * planeSize;
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x + nodeHalfSize + offset, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z + nodeHalfSize + offset));
			vertices.Add(new Vector3(nodePosition.x + nodeHalfSize + offset, 0, nodePosition.z + nodeHalfSize + offset));

			uvs.Add(new Vector2(0, 0));
			uvs.Add(new Vector2(size, 0));
			uvs.Add(new Vector2(0, size));
			uvs.Add(new Vector2(size, size));

			// Vertices 0, 1, 2, 3 are the low-left, low-right, high-left and high-right corners;
			// the order 0, 2, 1 and 2, 3, 1 winds clockwise seen from above, so the face points
			// up.
			triangles.Add(firstVertex);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 1);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 3);
			triangles.Add(firstVertex + 1);
	}

	void AddPlane(Vector3 nodePosition)
	{
		int firstVertex = vertices.Count;

			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x + nodeHalfSize, 0, nodePosition.z - nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x - nodeHalfSize, 0, nodePosition.z + nodeHalfSize));
			vertices.Add(new Vector3(nodePosition.x + nodeHalfSize, 0, nodePosition.z + nodeHalfSize));

			uvs.Add(new Vector2(0, 0));
			uvs.Add(new Vector2(1, 0));
			uvs.Add(new Vector2(0, 1));
			uvs.Add(new Vector2(1, 1));

			triangles.Add(firstVertex);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 1);
			triangles.Add(firstVertex + 2);
			triangles.Add(firstVertex + 3);
			triangles.Add(firstVertex + 1);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.B))
		{
			Rebuild();
		}
	}
}
