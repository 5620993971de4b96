using System.Collections.Generic;
using UnityEngine;

// The city side of the database: what the player builds, trains, researches and casts, each
// wrapping its battle data. Per level arrays: price, buildingTime and levelReq hold at index i what
// reaching level i + 1 takes (index 0: a building's construction; units, heroes and spells start
// at level 1); the other arrays hold at index i the value of level i + 1.

public class CityUnitData : Data, IUnitData
{
	// The battle data this entry stands for.
	public UnitData data;
	public List<GameObject> visual = new List<GameObject>();
	public Sprite activIcon;

	// Per level: minutes, price, and the lab, mage tower or castle level needed.
	public int[] buildingTime;
	public EnumDictionary[] price;
	public int[] levelReq;

	List<GameObject> IUnitData.visual { get { return visual; } }
	public int getID() { return ID; }
	public int getMaxLevel() { return maxLevel; }
}

/// <summary>
/// A soldier trained in the barracks.
/// </summary>
public class CityMeleeData : CityUnitData
{
	// Per level: gold for training one.
	public int[] hirePrice;
	// Minutes to train one.
	public int hireTime;
	// Story point (episode, level) where it can be trained.
	public Vector2 appear;
}

public class CitySpellData : CityUnitData
{
	public SpellData spell;
	public Sprite noactivIcon;
}

public class CityBuildingData : CityUnitData
{
	public new BuildingData data
	{
		get { return base.data as BuildingData; }
	}

	public Category category;
	// Castle level at which the first copy can be built.
	public int firstAvailableAt;
	public Sprite interactIcon;
	// Copies allowed at each castle level (index: castle level).
	public int[] copyRequire;

	// Copies allowed at the castle's current level.
	public int amountAvailable
	{
		get { return copyRequire[Production.castleLevel]; }
	}
}

public class BarrackData : CityBuildingData
{
	// Per level: room for units.
	public int[] capacity;
}

public class StorageData : CityBuildingData
{
	// Per level.
	public int[] capacity;
	public ResourceType resorceType;
}

public class MineData : CityBuildingData
{
	// Per level: resources produced a minute.
	public int[] resourceRate;
	public ResourceType resorceType;
}

public class MageTowerData : CityBuildingData
{
	// Tower level at which each spell slot opens.
	public List<int> numSlots = new List<int>();
}
