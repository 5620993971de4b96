using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base of every asset of the game's database (Resources/Data).
/// </summary>
public class Item : ScriptableObject
{
	static List<Item> all;

	/// <summary>
	/// Reads the database from the assets (once per game start: Static.InitGameDB).
	/// </summary>
	public static void Load()
	{
		all = new List<Item>(Resources.LoadAll<Item>("Data"));
	}

	/// <summary>
	/// Every entry of type T, in the database's order.
	/// </summary>
	public static List<T> GetAll<T>() where T : Item
	{
		if (all == null)
			Load();
		return all.OfType<T>().ToList();
	}
}

/// <summary>
/// A database entry with its ID (see the ID enum) and its number of levels.
/// </summary>
public class Data : Item
{
	public int ID;
	public int maxLevel;

	public static Data GetByID(int id)
	{
		return GetAll<Data>().Find(x => x.ID == id);
	}
}

/// <summary>
/// What UnitManager.spawn can make: one prefab per level in visual.
/// </summary>
public interface IUnitData
{
	int getID();
	int getMaxLevel();
	List<GameObject> visual { get; }
}
