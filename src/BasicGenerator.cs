using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the map generators: square island tiles laid out on a cell grid, with their origin on
/// the tile's lower x/z corner.
/// A shore map holds, for one side, each cell position along that side (z on the x sides, x on the
/// z sides) and the outermost edge of the land there, measured outward: the coordinate itself on
/// the positive sides, its negation on the negative ones, so a bigger value is always farther out.
/// A spawn point is (shore value, position along the side, tile size); Vector3.zero means none.
/// </summary>
public class BasicGenerator : MonoBehaviour
{
	public int spaceToCover;
	// Ruin pieces by size - 1.
	public GameObject[] ruins;

	public virtual void cleanMap()
	{
	}

	// Every map is generated on a clean one.
	public virtual void generateMap()
	{
		cleanMap();
	}

	protected GameObject getTile(int size, IslandData.TileType type = IslandData.TileType.Default)
	{
		List<IslandData> tiles = Item.GetAll<IslandData>().FindAll(x => x.size == size && x.type == type);
		return Instantiate(tiles[Random.Range(0, tiles.Count)].prefab) as GameObject;
	}

	/// <summary>
	/// Finds the first dent of the shore within the range (a flat run with higher land on both
	/// ends) and returns the biggest tile, up to 3, that fits into it.
	/// </summary>
	protected Vector3 makeSolid(Dictionary<int, int> shore, Vector2 range)
	{
		int end = (int)range.y;
		for (int p = (int)range.x + 1; p < end; p++)
		{
			if (!shore.ContainsKey(p) || !shore.ContainsKey(p - 1) || shore[p] >= shore[p - 1])
				continue;

			int floor = shore[p];
			int q = p;
			while (q < end && shore.ContainsKey(q) && shore[q] == floor)
				q++;
			if (q >= end || !shore.ContainsKey(q) || shore[q] <= floor)
				continue;

			int size = Mathf.Min(q - p, Mathf.Min(shore[p - 1], shore[q]) - floor, 3);
			return new Vector3(floor, p, size);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// A connector tile of 2 or 3 off the side, kept a cell away from its ends, where the side
	/// reaches farthest out; of those places, the one that touches most cells of that outermost
	/// land (a corner wall alone there would shut it off).
	/// </summary>
	protected Vector3 makeEntrance(Dictionary<int, int> shore, Vector2 range)
	{
		int size = Random.Range(2, 4);
		Vector3 best = getActualPoint(shore, (int)range.x + 1, size);
		for (int p = (int)range.x + 2; p < (int)range.y - size; p++)
		{
			Vector3 point = getActualPoint(shore, p, size);
			if (point.x > best.x || point.x == best.x && touching(shore, point) > touching(shore, best))
				best = point;
		}
		return best;
	}

	/// <summary>
	/// How many cells under a spawn point reach out to its depth.
	/// </summary>
	static int touching(Dictionary<int, int> shore, Vector3 spawnPoint)
	{
		int cells = 0;
		for (int p = (int)spawnPoint.y; p < spawnPoint.y + spawnPoint.z; p++)
			if (shore.ContainsKey(p) && shore[p] == (int)spawnPoint.x)
				cells++;
		return cells;
	}

	/// <summary>
	/// The tile stands beyond the outermost land of the cells it covers; over cells with no land at
	/// all it goes beyond the outermost land of the side.
	/// </summary>
	protected Vector3 getActualPoint(Dictionary<int, int> shore, int location, int size)
	{
		int depth = int.MinValue;
		for (int p = location; p < location + size; p++)
			if (shore.ContainsKey(p))
				depth = Mathf.Max(depth, shore[p]);

		if (depth == int.MinValue)
			foreach (int value in shore.Values)
				depth = Mathf.Max(depth, value);

		return new Vector3(depth, location, size);
	}

	/// <summary>
	/// A row of one-cell tiles along each side, each beyond the shore of its cell, carrying a wall
	/// (the first WallData) or, on a ruined row, now and then a ruin piece. The shores and limits
	/// grow with every tile, so a later side's row also closes the corner.
	/// </summary>
	protected List<GameObject> multyWall(Dictionary<AttachSide, Dictionary<int, int>> shores, RangeLimits limits, List<AttachSide> sides, GameObject parent, bool ruined)
	{
		var tiles = new List<GameObject>();
		WallData wallData = Item.GetAll<WallData>()[0];

		foreach (AttachSide side in sides)
		{
			Vector2 range = limits.sRange(side);
			for (int p = (int)range.x; p < (int)range.y; p++)
			{
				Vector3 coords = coordsFromSpawn(getActualPoint(shores[side], p, 1), side);
				GameObject tile = getTile(1);
				tile.transform.parent = parent.transform;
				tile.transform.localPosition = coords;
				tiles.Add(tile);

				trimShoreMap(shores, 1, coords);
				limits.x = new Vector2(Mathf.Min(limits.x.x, coords.x), Mathf.Max(limits.x.y, coords.x + 1));
				limits.z = new Vector2(Mathf.Min(limits.z.x, coords.z), Mathf.Max(limits.z.y, coords.z + 1));

				Transform piece;
				if (ruined && Random.value > 0.5f)
					piece = (Instantiate(ruins[0]) as GameObject).transform;
				else
				{
					Unit wall = (Static.instance != null ? Static.instance.uManager : FindObjectOfType<UnitManager>()).spawn(wallData, 1, false, false);
					// In a battle the wall is a defender's; on the explore map it is only a building.
					DamageDealer defender = wall as DamageDealer;
					if (defender != null)
						defender.team = UnitTeam.Defenders;
					piece = wall.transform;
				}
				piece.parent = tile.transform;
				piece.localPosition = new Vector3(0.5f, 0f, 0.5f);
			}
		}
		return tiles;
	}

	/// <summary>
	/// Local x/z corner of a tile laid against a side: on a negative side the corner lies the tile's
	/// size (spawnPoint.z) beyond the shore, so the tile stands off the land on every side. shift
	/// moves it along the side by whole cells. The flag is the callers' own (false for the cloud
	/// corners, of size 0, and the wave's boat); it moves nothing.
	/// </summary>
	public static Vector3 coordsFromSpawn(Vector3 spawnPoint, AttachSide side, bool flag = true, int shift = 0)
	{
		float depth = (int)side % 2 == 1 ? spawnPoint.x : -spawnPoint.x - spawnPoint.z;
		float along = spawnPoint.y + shift;
		return (int)side < 2 ? new Vector3(depth, 0f, along) : new Vector3(along, 0f, depth);
	}

	/// <summary>
	/// Pushes the four shores out over a tile of size placed at coords.
	/// </summary>
	public static void trimShoreMap(Dictionary<AttachSide, Dictionary<int, int>> shores, int size, Vector3 coords)
	{
		int x = Mathf.RoundToInt(coords.x);
		int z = Mathf.RoundToInt(coords.z);
		mark(shores, x, z, x + size, z + size);
	}

	/// <summary>
	/// The shore of one side from the tiles' colliders, taken in their parent's space. Non-zero
	/// limits bound the depth (x for the x sides, z for the z sides): tiles reaching outside them
	/// are left out.
	/// </summary>
	public static Dictionary<int, int> sideMapper(List<GameObject> tiles, AttachSide side, Vector2 limits)
	{
		var shores = new Dictionary<AttachSide, Dictionary<int, int>>();
		for (int s = 0; s < 4; s++)
			shores[(AttachSide)s] = new Dictionary<int, int>();

		foreach (GameObject tile in tiles)
		{
			Collider col = tile.collider;
			if (!col)
				continue;

			Vector3 min = col.bounds.center - col.bounds.extents;
			Vector3 max = col.bounds.center + col.bounds.extents;
			if (tile.transform.parent != null)
			{
				min -= tile.transform.parent.position;
				max -= tile.transform.parent.position;
			}
			int x0 = Mathf.RoundToInt(min.x), x1 = Mathf.RoundToInt(max.x);
			int z0 = Mathf.RoundToInt(min.z), z1 = Mathf.RoundToInt(max.z);

			int low = (int)side < 2 ? x0 : z0;
			int high = (int)side < 2 ? x1 : z1;
			if (limits != Vector2.zero && (low < limits.x || high > limits.y))
				continue;

			mark(shores, x0, z0, x1, z1);
		}
		return shores[side];
	}

	static void mark(Dictionary<AttachSide, Dictionary<int, int>> shores, int x0, int z0, int x1, int z1)
	{
		for (int z = z0; z < z1; z++)
		{
			raise(shores[AttachSide.xNeg], z, -x0);
			raise(shores[AttachSide.xPos], z, x1);
		}
		for (int x = x0; x < x1; x++)
		{
			raise(shores[AttachSide.zNeg], x, -z0);
			raise(shores[AttachSide.zPos], x, z1);
		}
	}

	static void raise(Dictionary<int, int> shore, int key, int value)
	{
		int old;
		if (!shore.TryGetValue(key, out old) || old < value)
			shore[key] = value;
	}
}

/// <summary>
/// x and z extents of a layout, each (min, max) with max exclusive.
/// </summary>
public class RangeLimits
{
	public Vector2 x;
	public Vector2 z;

	/// <summary>
	/// The range running along a side: z for the x sides, x for the z sides.
	/// </summary>
	public Vector2 sRange(AttachSide side)
	{
		return (int)side < 2 ? z : x;
	}
}
