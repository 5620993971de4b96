using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 25-31: explore an island map. A seed stands for a map the player saved (maps of seed 214 and 24 hold
/// what the jobs need: two piles on the first road; a key on the first island and a clear first road); they rest on
/// the generator's data.</summary>
public class ExploreJobsTests : HostTest
{
	const string scenario = "Explore_0_1";

	/// <summary>Enters the map of episode 0, level 1 as the episode map's button does; with a seed, that map is the
	/// player's saved one (its first enemies beaten as given).</summary>
	string Explore(int seed = 0, params bool[] beaten)
	{
		ExploreSManager.currentEpisode = 0;
		ExploreSManager.currentLevel = 1;
		if (seed != 0)
			PPlayer.savedScenarios[scenario] = new PExploreScenario { seed = seed, genStep = 1, playerPos = new Vector3(1.5f, 0, 1.5f), sidekickPos = new Vector3(2.5f, 0, 1.5f), enemies = beaten.ToList() };
		Static.instance.LoadScene(new SceneParam { sceneName = "ExploreNextGen" });
		return Do("wait 3", "screen");
	}

	static Hero Champion { get { return ((ExploreSManager)Static.instance.sManager).champion; } }
	static int Count(string screen, string text) { return Regex.Matches(screen, Regex.Escape(text)).Count; }
	static string Part(string screen, string from) { return screen.Substring(screen.IndexOf(from)); }

	/// <summary>Where the screen lists the n-th tappable of that name: "(x, z)".</summary>
	static string At(string screen, string name, int n = 0) { return Regex.Matches(screen, "  " + Regex.Escape(name) + " at (\\(.*\\))")[n].Groups[1].Value; }
	string Tap(string at) { return Do("tap " + at.Trim('(', ')').Replace(",", "")); }
	static Vector3 Point(string at) { string[] v = at.Trim('(', ')').Split(','); return new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), 0, float.Parse(v[1], CultureInfo.InvariantCulture)); }

	/// <summary>Runs frames until done (at most the given game time) and returns the screen of that moment.</summary>
	string Until(Func<bool> done, float seconds = 40)
	{
		for (float t = 0; t < seconds && !done(); t += 0.1f) Engine.Run(0.1f);
		Assert.True(done());
		return Screen();
	}

	void Battle(bool win)
	{
		Assert.StartsWith("scene BattleNextGen", Do("wait 3", "screen"));
		((BattleSManager)Static.instance.sManager).BattleFinal(win);
		Do("wait 3", "click ContinueButton", "wait 4");
	}

	[Fact]
	public void AMapIsGeneratedAndTheSameMapIsRestoredWhenThePlayerComesBack()
	{
		string s = Explore();
		Assert.StartsWith("scene ExploreNextGen", s);
		Assert.Contains("[GoHomeButton]", s);
		// Two islands, each guarded by an enemy with an altar to open the next road, under clouds; the final enemy.
		Assert.Equal(2, Count(s, "  Enemy at"));
		Assert.Equal(2, Count(s, "  Altar at"));
		Assert.Contains("Boss at", s);
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<BorderClouds>().Length);

		Do("click GoHomeButton", "wait 3");
		Assert.Equal(Part(s, "units:"), Part(Explore(), "units:"));
		NoErrors();
	}

	[Fact]
	public void TheHeroWalksWhereTappedWithHisSidekickButNotPastAGuardOrIntoTheSky()
	{
		Explore(24);
		Assert.Matches("Champion level 1 at .* walk", Do("tap 5.5 1.5", "screen"));
		Until(() => Vector3.Distance(Champion.transform.position, new Vector3(5.5f, 0, 1.5f)) < 0.01f);
		Do("wait 2");
		Assert.InRange(Vector3.Distance(Champion.sidekick.transform.position, Champion.transform.position), 0.5f, 1);

		// Nothing to walk on.
		Do("tap -3 -5", "wait 2");
		Assert.InRange(Vector3.Distance(Champion.transform.position, new Vector3(5.5f, 0, 1.5f)), 0, 0.01f);
		// The first island, behind its unbeaten guard: the hero gets no farther than the guard.
		Do("tap -15.5 8.5");
		Until(() => !Champion.moved);
		Assert.InRange(Champion.transform.position.z, 3, 5);
		NoErrors();
	}

	[Fact]
	public void NoRoadRunsOntoAnIslandBesideItsGuard()
	{
		// A map whose first road ran into the first island beside its guard: tapped beside that island's altar,
		// the hero gets no farther than the guard.
		string s = Explore(-1058484041);
		Vector3 guard = Point(At(s, "Enemy")), altar = Point(At(s, "Altar"));
		Do(FormattableString.Invariant($"tap {altar.x + 0.6f} {altar.z - 0.6f}"));
		Until(() => !Champion.moved);
		Assert.InRange(Vector3.Distance(Champion.transform.position, guard), 0, 2.5f);
		NoErrors();
	}

	[Fact]
	public void CollectingTwoPilesAndAChestGivesTheirResourcesWithAFloatingNumber()
	{
		// The first guard beaten: its chest lies on the island behind it.
		string s = Explore(214, true);
		Assert.Equal(2, Count(s, "Bush(Clone) at"));
		Tap(At(s, "Bush(Clone)", 0));
		Assert.Equal(2, Count(Until(() => PPlayer.resources[ResourceType.Wood] == 520), "Label \"20\""));
		Tap(At(s, "Bush(Clone)", 1));
		Until(() => PPlayer.resources[ResourceType.Wood] == 540);
		Tap(At(s, "Chest"));
		s = Until(() => PPlayer.resources[ResourceType.Gold] == 575);
		Assert.Contains("Label \"75\"", s);
		Assert.DoesNotContain("Bush", s);
		Assert.DoesNotContain("Chest", s);
		NoErrors();
	}

	[Fact]
	public void AKeyUnlocksItsAltarWhoseRoadRisesAndTheIslandsCloudsClear()
	{
		string s = Explore(24, true);
		string key = At(s, "Chest", 0), altar = At(s, "Altar", 0);
		Assert.DoesNotContain("Bush", s);

		// Without its key the altar only shows the key (the enchantress goes there while the hero walks away).
		Do("tap 0.5 0.5");
		Tap(altar);
		Until(() => Screen().Contains("camera on " + key));
		s = Until(() => Screen().Contains("camera on (0.5, 0.5)"));
		Assert.Contains("Altar at " + altar, s);
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<BorderClouds>().Length);

		Tap(key);
		Until(() => !Screen().Contains("Chest at " + key));
		Assert.Equal(500, PPlayer.resources[ResourceType.Gold]);
		Tap(altar);
		// The enchantress casts: the road rises with the pile on it; the first island's clouds fade.
		s = Until(() => Screen().Contains("Bush(Clone) at"));
		Assert.DoesNotContain("Altar at " + altar, s);
		Until(() => UnityEngine.Object.FindObjectsOfType<BorderClouds>().Length == 1);

		// Once its pile is collected, the whole road tile of the pile is walkable.
		Tap(At(s, "Bush(Clone)"));
		Until(() => PPlayer.resources[ResourceType.Wood] == 520);
		Do("tap -17.5 17.5");
		Until(() => Vector3.Distance(Champion.transform.position, new Vector3(-17.5f, 0, 17.5f)) < 0.01f);
		NoErrors();
	}

	[Fact]
	public void ABridgeIsPaidAndBuiltByAWorkerAndCannotBeBuiltWithoutTheWood()
	{
		Explore(214);
		// Before the bridge stands, the islet in the lagoon is out of the hero's reach.
		Do("tap 9 8", "wait 12");
		Assert.True(Vector3.Distance(Champion.transform.position, new Vector3(9, 0, 8)) > 3);

		PPlayer.resources[ResourceType.Wood] = 50;
		string s = Do("tap 5 8", "screen");
		Assert.Contains("Description \"Buy the missing resources for", s);
		Assert.Contains("Bridge at", s);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Attacker>());
		Do("click ShortageCancelButton");

		PPlayer.resources[ResourceType.Wood] = 500;
		s = Do("tap 5 8", "screen");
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
	public void AMapEnemyIsFoughtInABattleAndShowsBeatenAfterAWinAndTheFinalWinRecordsProgress()
	{
		string s = Explore(214);
		string first = At(s, "Enemy", 0), second = At(s, "Enemy", 1);
		Tap(first);
		Assert.IsType<PExploreScenario>(PPlayer.savedScenarios[scenario]);
		Battle(true);
		s = Screen();
		Assert.StartsWith("scene ExploreNextGen", s);
		Assert.DoesNotContain("Enemy at " + first, s);
		Assert.Contains("Chest at " + first, s);

		// A lost battle goes home; the enemy still stands when the player comes back.
		Tap(second);
		Battle(false);
		Assert.StartsWith("scene NewCity", Screen());
		s = Explore();
		Assert.Contains("Enemy at " + second, s);
		Assert.Contains("Chest at " + first, s);

		Tap(At(s, "Boss"));
		Battle(true);
		Assert.StartsWith("scene NewCity", Screen());
		Assert.Equal(2, PPlayer.episodeProgress[0]);
		Assert.False(PPlayer.savedScenarios.ContainsKey(scenario));
		NoErrors();
	}

	[Fact]
	public void GoingHomeSavesTheMapButNotBeforeTheCombatTutorial()
	{
		Explore(214);
		Do("tap 5.5 1.5", "wait 4");
		PPlayer.episodeProgress[0] = 0;
		Assert.StartsWith("scene ExploreNextGen", Do("click GoHomeButton", "wait 3", "screen"));

		PPlayer.episodeProgress[0] = 1;
		string s = Do("click GoHomeButton", "wait 3", "screen");
		Assert.StartsWith("scene NewCity", s);
		Assert.Contains("[ShopButton]", s);
		Assert.InRange(Vector3.Distance(new Vector3(5.5f, 0, 1.5f), ((PExploreScenario)PPlayer.savedScenarios[scenario]).playerPos), 0, 0.01f);
		NoErrors();
	}
}
