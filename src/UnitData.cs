using System.Collections.Generic;
using UnityEngine;

// The battle side of the database: units, buildings, spells, tiles and the generators' tables.
// Arrays marked "per level" hold one entry per level, index level - 1.

/// <summary>
/// Stats of a unit or building that fights.
/// </summary>
public class UnitData : Data, IUnitData
{
	public List<GameObject> visual = new List<GameObject>();
	public UnitGroup group;

	// Per level.
	public int[] maxHP;
	public int[] damage;

	public float attackRange;
	// Seconds between two hits.
	public float attackSpeed;

	List<GameObject> IUnitData.visual { get { return visual; } }
	public int getID() { return ID; }
	public int getMaxLevel() { return maxLevel; }
}

public class MeleeData : UnitData
{
	public GameObject[] prefab;
	// Room taken in a barrack or a boat (and threat for the generators).
	public int hireRoom;
	public float moveSpeed;
	public Sprite mainImage;
}

public class RangerData : MeleeData
{
	public GameObject bulletPrefab;
}

public class BuildingData : UnitData
{
	// Footprint edge in cells.
	public int size;
	// Edge of the island the building stands on (IslandData.size).
	public int islandSize;
}

public class WallData : BuildingData
{
	// Path penalty per hit point.
	public int ratio;
	// Four neighbour orientations per level.
	public List<Sprite> sprites = new List<Sprite>();
}

public class TowerData : BuildingData
{
}

/// <summary>
/// A spell cast in battle for mana: manaReq, plus delta for every earlier cast of it in the battle.
/// </summary>
public class SpellData : Data, IUnitData
{
	public List<GameObject> visual = new List<GameObject>();
	public int manaReq;
	public int delta;

	List<GameObject> IUnitData.visual { get { return visual; } }
	public int getID() { return ID; }
	public int getMaxLevel() { return maxLevel; }
}

/// <summary>
/// A spell that drops bullets around the point it is cast at (per level arrays).
/// </summary>
public class SpellRangedData : SpellData
{
	public MagicBullet bullet;
	// Damage or healing of one bullet.
	public int[] bulletValue;
	public int[] bulletCount;
	public float[] bulletDelay;
	public float[] bulletRange;
	// Team the bullets act on.
	public UnitTeam team;
}

/// <summary>
/// An entry that only names a prefab (scaffold, highlight, spawn effect).
/// </summary>
public class PrefabData : Data
{
	public GameObject prefab;
}

/// <summary>
/// A square tile of land (or ice: the boats) of size by size cells.
/// </summary>
public class IslandData : Data
{
	public enum TileType { Default, Ice }

	public int size;
	public TileType type;
	public GameObject prefab;
}

/// <summary>
/// A defender the generators may use once the story reaches storyLevel (episode, level).
/// </summary>
public class GenDefenderData : Data
{
	public Vector2 storyLevel;
	public UnitData data;
}

/// <summary>
/// A lootable building the battle generator may place, and what it drops.
/// </summary>
public class GenLootData : Data
{
	public Vector2 storyLevel;
	public BuildingData building;
	public ResourceType drop;
}

/// <summary>
/// Decoration prefabs for the island styles in tags: size 0 is small decor, above 0 a big piece
/// for a tile of that size (or one larger); side below 0 spreads it along x only, above 0 along z.
/// </summary>
public class GenDecorData : Data
{
	public int size;
	public int side;
	public Dictionary<IslandStyle, int> tags = new Dictionary<IslandStyle, int>();
	public GameObject[] prefab;
	// Story point (episode, level) from which it appears.
	public Vector2 unlock;
}
