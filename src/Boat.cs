using UnityEngine;
using Pathfinding;

/// <summary>
/// Boat put on the water by the Spawner: lands its barrack's trained stacks, or its camp's hero, on
/// the walkable ground nearest to it, as attackers.
/// </summary>
public class Boat : MonoBehaviour
{
	public PBuilding barrack;
	public int size;

	void Start()
	{
		Vector3 shore = Shore(transform.position + new Vector3(size, 0f, size) * 0.5f);
		var heroCamp = barrack as PHeroCamp;

		if (heroCamp != null)
		{
			Land(heroCamp.hero, heroCamp.hero.level, shore);
			return;
		}

		foreach (PUnitStack stack in (barrack as PBarrack).units)
			for (int i = 0; i < stack.amount; i++)
				Land(stack, PPlayer.getLevel(stack.id), shore);
	}

	/// <summary>
	/// Stack and hero IDs are city entries; the battle unit is the data they wrap. The unit keeps
	/// its saved item, so BattleUManager counts its death against the stack or the hero.
	/// </summary>
	static void Land(PUnit rider, int level, Vector3 shore)
	{
		var cityData = Data.GetByID(rider.id) as CityUnitData;
		DamageDealer unit = Land(cityData.data, level, UnitTeam.Attackers, shore);
		unit.pData = rider;
	}

	public static DamageDealer Land(IUnitData data, int level, UnitTeam team, Vector3 shore)
	{
		var unit = Static.instance.uManager.spawn(data, level) as DamageDealer;
		unit.team = team;
		// Spread within the shore node (0.5 wide), so that all stand on land.
		unit.transform.position = shore + new Vector3(Random.Range(-0.2f, 0.2f), 0f, Random.Range(-0.2f, 0.2f));
		return unit;
	}

	/// <summary>
	/// Centre of the open walkable navigation node nearest to the point (a wall's nodes are walkable
	/// for the wall jumps, but nobody lands on a wall).
	/// </summary>
	public static Vector3 Shore(Vector3 point)
	{
		Vector3 best = point;
		float min = float.MaxValue;
		foreach (GraphNode node in AstarPath.active.astarData.gridGraph.nodes)
		{
			if (!node.Walkable || node.unit as Wall)
				continue;
			float dist = ((Vector3)node.position - point).sqrMagnitude;
			if (dist < min)
			{
				min = dist;
				best = (Vector3)node.position;
			}
		}
		return best;
	}
}
