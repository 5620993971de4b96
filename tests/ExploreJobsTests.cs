using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Explore an island map, entered through the portal's episode map. A new island's map is made
/// from the clock: where a job needs what not every map holds, new games are started until the first island's map
/// holds it.</summary>
public class ExploreJobsTests : HostTest
{
	const string scenario = "Explore_0_1";

	/// <summary>Only for the generator's rule tests: enters the map of episode 0, level 1 as the player's saved map of
	/// that seed (no portal path can fix an island's map); with a point, the first guard is beaten and the hero and his
	/// sidekick stand there.</summary>
	string Explore(int seed, Vector3? at = null)
	{
		ExploreSManager.currentEpisode = 0;
		ExploreSManager.currentLevel = 1;
		var saved = new PExploreScenario { seed = seed, genStep = 1, playerPos = at ?? new Vector3(1.5f, 0, 1.5f), sidekickPos = at ?? new Vector3(2.5f, 0, 1.5f) };
		if (at != null) saved.enemies.Add(true);
		PPlayer.savedScenarios[scenario] = saved;
		Static.instance.LoadScene(new SceneParam { sceneName = "ExploreNextGen" });
		return Do("wait 3", "screen");
	}

	static MapManager Map { get { return ((ExploreSManager)Static.instance.sManager).map; } }
	static Hero Champion { get { return ((ExploreSManager)Static.instance.sManager).champion; } }
	static int Count(string screen, string text) { return Regex.Matches(screen, Regex.Escape(text)).Count; }
	static string Part(string screen, string from) { return screen.Substring(screen.IndexOf(from)); }

	/// <summary>Where the screen lists the n-th tappable of that name: "(x, z)".</summary>
	static string At(string screen, string name, int n = 0) { return Regex.Matches(screen, "  " + Regex.Escape(name) + " at (\\(.*\\))")[n].Groups[1].Value; }

	/// <summary>Runs frames until done (at most the given game time) and returns the screen of that moment.</summary>
	string Until(Func<bool> done, float seconds = 40)
	{
		for (float t = 0; t < seconds && !done(); t += 0.1f) Engine.Run(0.1f);
		Assert.True(done());
		return Screen();
	}

	/// <summary>Collects the piles that the screen lists (on the first road, in its way), one after another.</summary>
	string CollectThePiles(string s)
	{
		for (int i = 0; i < Count(s, "Bush(Clone) at"); i++)
		{
			Do(TapOn(s, "Bush(Clone)", i));
			Until(() => PPlayer.resources[ResourceType.Wood] == 520 + 20 * i);
		}
		return Screen();
	}

	/// <summary>Wins the battle of the first island's guard and comes back to the island.</summary>
	string WinTheFirstGuard()
	{
		ToBattle(12);
		Attack();
		Assert.Contains("Victory \"Victory\"", WaitForResult());
		return Do("click ContinueButton", "wait 4", "screen");
	}

	[Fact]
	public void AMapIsGeneratedAndRestoredWithTheHeroWhereHeStoodWhenThePlayerComesBackFromHome()
	{
		string s = ToIsland();
		Assert.StartsWith("scene ExploreNextGen", s);
		// Two islands, each guarded by an enemy with an altar to open the next road, under clouds; the final enemy.
		Assert.Equal(2, Count(s, "  Enemy at"));
		Assert.Equal(2, Count(s, "  Altar at"));
		Assert.Contains("Boss at", s);
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<BorderClouds>().Length);

		Do("tap 5.5 1.5", "wait 4");
		string home = Do("click GoHomeButton", "wait 3", "screen");
		Assert.StartsWith("scene NewCity", home);
		Assert.Contains("[ShopButton]", home);
		string back = ToIsland();
		Assert.Equal(Part(s, "tappable:"), Part(back, "tappable:"));
		Assert.Contains("Champion level 1 at (5.5, 1.5)", back);
		NoErrors();
	}

	[Fact]
	public void TheHeroWalksWhereTappedWithHisSidekickButNotIntoTheSky()
	{
		ToIsland();
		Assert.Matches("Champion level 1 at .* walk", Do("tap 5.5 1.5", "screen"));
		Until(() => Vector3.Distance(Champion.transform.position, new Vector3(5.5f, 0, 1.5f)) < 0.01f);
		Do("wait 2");
		Assert.InRange(Vector3.Distance(Champion.sidekick.transform.position, Champion.transform.position), 0.5f, 1);

		// Nothing to walk on: the start island's lagoon.
		Do("tap 6 5", "wait 2");
		Assert.InRange(Vector3.Distance(Champion.transform.position, new Vector3(5.5f, 0, 1.5f)), 0, 0.01f);

		// Round the lagoon's corner the sidekick keeps to the land, its last straight step too.
		Do("tap 6.1 1.6", "wait 5", "tap 3.8 6.6");
		for (int frame = 0; frame < 100; frame++, Engine.Frame())
			Assert.True(HasGround(Champion.sidekick.transform.position));
		NoErrors();
	}

	[Theory]
	// Maps whose first road ran into the first island beside its guard: with the guard's connector set at random,
	[InlineData(-1058484041)]
	// and with the road's last stretch bounded on the side away from the island.
	[InlineData(-1627292777)]
	public void NoRoadRunsOntoAnIslandBesideItsGuard(int seed)
	{
		// Tapped beside that island's altar, the hero walks but stays off the island: its guard's tile is the only way on.
		Vector3 beside = PointOf(Explore(seed), "Altar") + new Vector3(0.6f, 0, -0.6f);
		Do(Tap(beside));
		Assert.True(Champion.moved);
		Until(() => !Champion.moved);
		Assert.True(Vector3.Distance(Champion.transform.position, beside) > 1);
		NoErrors();
	}

	[Fact]
	public void ABeatenGuardsTileLeadsOntoItsIslandAndOnToItsAltar()
	{
		// A map whose first guard's connector touched its island only at a corner wall (walls block after 3 s).
		Vector3 guard = PointOf(Explore(1988180179), "Enemy");
		NewGame();
		string s = Explore(1988180179, guard);
		Vector3 altar = PointOf(s, "Altar");
		Do("wait 5", Tap(altar));
		Until(() => Vector3.Distance(Champion.sidekick.transform.position, altar) <= 1.5f);
		NoErrors();
	}

	[Fact]
	public void CollectingThePilesAndTheChestABeatenGuardLeavesGivesTheirResourcesWithAFloatingNumber()
	{
		// Piles on the first road; the first guard's chest holds coins.
		string s = ToIslandWhere(m => m.Contains("Bush(Clone) at") && InFront(PointOf(m, "Bush(Clone)")) && InFront(PointOf(m, "Enemy"))
			&& Map.battles[0].defeatedState.GetComponentsInChildren<LootChest>(true)[0].dropType == Loot.LootType.coin);
		// Each pile stands in the road's way; collected, the whole road tile of the pile is walkable.
		string after = CollectThePiles(s);
		Assert.Contains("Label \"20\"", after);
		Assert.DoesNotContain("Bush", after);
		Do(TapOn(s, "Bush(Clone)"));
		Until(() => Vector3.Distance(Champion.transform.position, PointOf(s, "Bush(Clone)")) < 0.01f);

		string guard = At(s, "Enemy"), tapGuard = TapOn(s, "Enemy");
		s = WinTheFirstGuard();
		Assert.DoesNotContain("Enemy at " + guard, s);
		Assert.Contains("Chest at " + guard, s);
		int gold = PPlayer.resources[ResourceType.Gold];
		Do(tapGuard);
		s = Until(() => PPlayer.resources[ResourceType.Gold] == gold + 75);
		Assert.Contains("Label \"75\"", s);
		Assert.DoesNotContain("Chest at " + guard, s);
		NoErrors();
	}

	[Fact]
	public void AKeyUnlocksItsAltarWhoseRoadRisesAndTheIslandsCloudsClear()
	{
		// The first island holds the key to its altar and no walls (which can shut the way to the key off); the road
		// beyond it holds a pile.
		string s = ToIslandWhere(m => Map.roads[1].needKey && Map.transform.Find("Isle0").GetComponentsInChildren<ExploreBuilding>(true).Length == 0
			&& Map.roads[1].road.GetComponentsInChildren<Loot>(true).Length > 0 && InFront(PointOf(m, "Enemy")) && InFront(PointOf(m, "Chest")) && InFront(PointOf(m, "Altar")));
		string key = At(s, "Chest"), altar = At(s, "Altar"), guard = At(s, "Enemy");
		string tapKey = TapOn(s, "Chest"), tapAltar = TapOn(s, "Altar"), tapGuard = TapOn(s, "Enemy");
		// The way onto the island: the piles on the road, the guard, the chest that the guard leaves.
		CollectThePiles(s);
		WinTheFirstGuard();
		Do(tapGuard);
		Until(() => !Screen().Contains("Chest at " + guard));

		// Without its key the altar only shows the key (the enchantress goes there, the hero stays).
		string hero = Regex.Match(Screen(), "Champion level 1 at (\\(.*?\\))").Groups[1].Value;
		Do(tapAltar);
		Until(() => Screen().Contains("camera on " + key));
		s = Until(() => Screen().Contains("camera on " + hero));
		Assert.Contains("Altar at " + altar, s);
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<BorderClouds>().Length);

		int gold = PPlayer.resources[ResourceType.Gold];
		Do(tapKey);
		Until(() => !Screen().Contains("Chest at " + key));
		Assert.Equal(gold, PPlayer.resources[ResourceType.Gold]);
		Do(tapAltar);
		// The enchantress casts: the road rises with the pile on it; the first island's clouds fade.
		s = Until(() => Screen().Contains("Bush(Clone) at"));
		Assert.DoesNotContain("Altar at " + altar, s);
		Until(() => UnityEngine.Object.FindObjectsOfType<BorderClouds>().Length == 1);
		NoErrors();
	}

	[Fact]
	public void ABridgeIsPaidAndBuiltByAWorker()
	{
		ToIsland();
		// Before the bridge stands, the islet in the lagoon is out of the hero's reach.
		Do("tap 9 8", "wait 12");
		Assert.True(Vector3.Distance(Champion.transform.position, new Vector3(9, 0, 8)) > 3);

		string s = Do("tap 5 8", "screen");
		Assert.Contains("Wood 400", s);
		Assert.DoesNotContain("Bridge at", s);
		Attacker worker = UnityEngine.Object.FindObjectsOfType<Attacker>().Single();
		Vector3 start = worker.transform.position;
		Do("wait 3");
		Assert.NotEqual(start, worker.transform.position);
		Until(() => !worker);
		Do("tap 9 8");
		Until(() => Vector3.Distance(Champion.transform.position, new Vector3(9, 0, 8)) < 0.01f);
		NoErrors();
	}

	[Fact]
	public void ALostMapBattleGoesHomeLeavingItsGuardAndTheBossWinRecordsProgress()
	{
		string s = ToIslandWhere(m => InFront(PointOf(m, "Enemy")) && InFront(PointOf(m, "Boss")));
		string guard = At(s, "Enemy");
		// A lost battle goes home; the guard still stands when the player comes back.
		ToBattle(2);
		s = Do("click StartButton", "click SurrenderButton", "wait 3", "click ContinueButton", "wait 3", "screen");
		Assert.StartsWith("scene NewCity", s);
		Assert.DoesNotContain("tutor_hire", s);
		s = ToIsland();
		Assert.Contains("Enemy at " + guard, s);
		Assert.DoesNotContain("Chest at " + guard, s);

		ToBattle(12, "Boss");
		Attack();
		Assert.Contains("Victory \"Victory\"", WaitForResult());
		// Home, the episode's progress starts the city tutorial's next lines.
		s = Do("click ContinueButton", "wait 4", "screen");
		Assert.StartsWith("scene NewCity", s);
		Assert.Contains("Text \"tutor_hire_0\"", s);
		NoErrors();
	}
}
