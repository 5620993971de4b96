using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Units and the generators' base: damage routing, a hero's path, a generated battle map.</summary>
public class UnitsTests : HostTest
{
	static T Battle<T>() where T : Unit { return Static.instance.uManager.getAllUnits().OfType<T>().First(u => u && !(u is Archer)); }

	static void MeleeHit(Attacker attacker, DamageDealer target)
	{
		attacker.target = target;
		attacker.isAttacking = true;
		attacker.doAttack();
	}

	[Fact]
	public void MeleeHitsReachTheWallsAndLootBuildingsOwnRulesAndADeathIsReportedOnce()
	{
		ToIsland();
		ToBattle(2);
		Attacker goblin = Battle<Attacker>();
		Wall wall = Battle<Wall>();
		LootableBuilding store = Battle<LootableBuilding>();

		// A wall's path penalty follows its hit points.
		MeleeHit(goblin, wall);
		Assert.Equal(94, wall.HP);
		Assert.Equal(940u, AstarPath.active.astarData.gridGraph.GetNearest(wall.transform.position).Penalty);

		// A lootable building hands its resources out as it loses hit points.
		int before = PPlayer.resources[store.resourceType], amount = store.amount;
		for (int i = 0; i < 5; i++) MeleeHit(goblin, store);
		Assert.True(store.amount < amount);
		Assert.Equal(before + amount - store.amount, PPlayer.resources[store.resourceType]);

		int deaths = 0;
		wall.onHpRanOut += u => deaths++;
		MeleeHit(goblin, wall);
		wall.TakeDamage(1000, goblin);
		wall.TakeDamage(1000, goblin);
		Assert.True(wall.dead);
		Assert.Equal(1, deaths);
	}

	[Fact]
	public void TheBattleGeneratorLaysOutJoinedTilesThatNeverOverlap()
	{
		ToIsland();
		ToBattle(2);
		var generator = Object.FindObjectOfType<CombatGenerator>();
		for (int seed = 1; seed <= 10; seed++)
		{
			Random.seed = seed;
			generator.generateMap();
			var tiles = new List<Bounds>();
			foreach (Transform t in generator.map.transform)
			{
				Bounds b = t.collider.bounds;
				Assert.DoesNotContain(tiles, o => Overlap(o, b, 0) > 0.01f && Overlap(o, b, 2) > 0.01f);
				// Each tile is laid against the land before it: they share an edge.
				Assert.True(tiles.Count == 0 || tiles.Exists(o => Overlap(o, b, 0) > -0.01f && Overlap(o, b, 2) > -0.01f && Overlap(o, b, 0) + Overlap(o, b, 2) > 0.99f), "seed " + seed + ": " + t.name + " apart");
				tiles.Add(b);
			}
			Assert.True(tiles.Count > 10);
		}
	}

	static float Overlap(Bounds a, Bounds b, int axis) { return Mathf.Min(a.max[axis], b.max[axis]) - Mathf.Max(a.min[axis], b.min[axis]); }
}
