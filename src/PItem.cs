using System;
using System.Collections.Generic;
using UnityEngine;

// The player's profile: what the player owns and where. Every item joins the profile when it is
// made, so a building's new profile (CityBuilding.createProfile) is found by PItem.GetAll at once.

[Serializable]
public class PItem
{
	// The profile's items; PlayerProfile.Apply puts a starting profile's items here.
	internal static readonly List<PItem> all = new List<PItem>();

	public PItem()
	{
		all.Add(this);
	}

	public static List<T> GetAll<T>() where T : PItem
	{
		return all.FindAll(x => x is T).ConvertAll(x => (T)x);
	}
}

/// <summary>
/// A unit or building: its data ID and level.
/// </summary>
[Serializable]
public class PUnit : PItem
{
	public int id;
	public int level;

	public IUnitData data
	{
		get { return Data.GetByID(id) as IUnitData; }
	}
}

/// <summary>
/// A unit with its own place in a scene; unit links it to the spawned Unit while the scene runs.
/// </summary>
[Serializable]
public class PUniqueUnit : PUnit
{
	public int instanceID;
	public string sceneName;
	// Position of the unit's island.
	public Vector3 pos;
	[NonSerialized] public Unit unit;
}

[Serializable]
public class PBuilding : PUniqueUnit
{
}

/// <summary>
/// Trained units of one kind (id: the CityMeleeData).
/// </summary>
[Serializable]
public class PUnitStack : PUnit
{
	public int amount;
}

[Serializable]
public class PBarrack : PBuilding
{
	public List<PUnitStack> units = new List<PUnitStack>();
	// queue[0] is in training.
	public List<PUnitStack> queue = new List<PUnitStack>();
}

[Serializable]
public class PMine : PBuilding
{
	public ResourceType type;
	// Produced, not yet collected.
	public int resourceAmount;
}

[Serializable]
public class PStore : PBuilding
{
	public ResourceType type;
}

[Serializable]
public class PMageTower : PBuilding
{
	// Spell IDs (CitySpellData) in the slots; 0 is an empty slot.
	public int[] availableSpells = new int[6];
	// Spell being researched and the level it reaches.
	public KeyValuePair<ID, int> queuedUpgrade;
}

[Serializable]
public class PLab : PBuilding
{
	// Unit being researched and the level it reaches.
	public KeyValuePair<ID, int> queuedUpgrade;
}

[Serializable]
public class PCastle : PBuilding
{
}

[Serializable]
public class PHeroCamp : PBuilding
{
	public PHero hero;
}

/// <summary>
/// A hero (id: its CityUnitData); level counts from 0.
/// </summary>
[Serializable]
public class PHero : PUnit
{
	public int curExp;
}

/// <summary>
/// Saved state of a scene (PPlayer.savedScenarios).
/// </summary>
[Serializable]
public class PScenario : PItem
{
}

[Serializable]
public class PExploreScenario : PScenario
{
	// Generator seed and the story point (episode, level) the map was made for.
	public int seed;
	public int genEp;
	public int genStep;
	public Vector3 playerPos;
	public Vector3 sidekickPos;
	public int sceneStep;
	// Per map enemy: beaten.
	public List<bool> enemies = new List<bool>();
	public List<AltarState> roads = new List<AltarState>();
	public List<bool> looted = new List<bool>();
	public List<bool> buildings = new List<bool>();
}
