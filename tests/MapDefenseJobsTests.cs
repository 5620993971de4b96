using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The episode map, starting a town defence and defending the city in waves.</summary>
public class MapDefenseJobsTests : HostTest
{
	string OpenMap() { return Do(tapPortal, "click InteractButton", "screen"); }

	int Loot { get { return new[] { ResourceType.Wood, ResourceType.Stone, ResourceType.Gold }.Sum(r => PPlayer.resources[r]); } }

	/// <summary>From the portal's defence button, offered once the first defence is won.</summary>
	void EnterDefence()
	{
		// Fixed dice, so that the waves land the same way alone and in the full suite.
		Random.seed = 21;
		Do(tapPortal, "click DefenseButton", "click ConfirmButton", "wait 3");
	}

	[Fact]
	public void PortalMapUnlocksANodeForTokensAndStartsIt()
	{
		string s = OpenMap();
		Assert.Contains("Title \"episode_0\"", s);
		Assert.Contains("[Level1]\n    Label \"2\"", s);
		Assert.Contains("[LevelRandom]\n    Label \"100\"", s);
		Assert.DoesNotContain("[Level0]", s);

		s = Do("click Level1", "wait 1", "screen");
		Assert.Contains("Token 3", s);
		Assert.Contains("Navcoins \"3\"", s);
		Assert.Matches("\\[Level1\\]\n    Label \"(1h 59m|2h 0m)\"", s);
		NoErrors();

		s = Do("click Level1", "screen");
		Assert.Contains("clouds closing", s);
		Assert.DoesNotContain("(MapMenu on)", s);
		Assert.Equal(1, ExploreSManager.currentLevel);
		Do("wait 2.5");
		Assert.Equal("ExploreNextGen", Application.loadedLevelName);
	}

	[Fact]
	public void LockedNodesChargeInsteadOfStartingAndLockAgainAfterTheirTime()
	{
		OpenMap();
		string s = Do("click LevelRandom", "screen");
		Assert.Contains("Gold 400/1000", s);
		Assert.Matches("\\[LevelRandom\\]\n    Label \"(29m 59s|30m 0s)\"", s);
		WaitLong(1800);
		Assert.Contains("[LevelRandom]\n    Label \"100\"", Screen());

		// A node whose unlock ran out takes its price again rather than starting.
		Do("click Level1");
		WaitLong(7200);
		s = Do("click Level1", "screen");
		Assert.StartsWith("scene NewCity", s);
		Assert.DoesNotContain("clouds", s);
		Assert.Contains("Token 1", s);
		WaitLong(7200);

		// Too few tokens: the shortage popup, nothing paid, the node stays locked.
		s = Do("click Level1", "screen");
		Assert.Contains("Token 1", s);
		Assert.Contains("Title \"gui_resourceshortage_title_res\"", s);
		s = Do("click ShortageCancelButton", "screen");
		Assert.Contains("[Level1]\n    Label \"2\"", s);
		Assert.Contains("Token 1", s);
		NoErrors();
	}

	[Fact]
	public void EpisodesBrowseUpToTheLastUnlocked()
	{
		// The third level's boss, fought with a full barrack, finishes episode 0 (Player.GainProgress).
		ToIslandWhere(s => InFront(PointOf(s, "Boss")), () =>
		{
			WinTheFirstDefence();
			Do(tapBarrack, "click InteractButton");
			for (int i = 0; i < 7; i++) Do("click Units/UnitIcon " + i % 2 + "/Portrait");
			Do("click CloseButton");
			WaitLong(600);
			return ToIsland(2);
		});
		ToBattle(7, "Boss");
		Attack();
		Assert.Contains("Victory \"Victory\"", WaitForResult());
		Do("click ContinueButton", "wait 4");

		// The map opens on the last episode unlocked.
		string s = OpenMap();
		Assert.Contains("Title \"episode_1\"", s);
		Assert.Contains("[Level0]\n    Label \"1\"", s);
		Assert.Contains("[PrevButton]", s);
		Assert.DoesNotContain("[NextButton]", s);

		s = Do("click PrevButton", "screen");
		Assert.Contains("Title \"episode_0\"", s);
		Assert.Contains("[NextButton]", s);
		Assert.DoesNotContain("[PrevButton]", s);
		Assert.DoesNotContain("[Level1]", s);
		Assert.Contains("Title \"episode_1\"", Do("click NextButton", "screen"));
		NoErrors();
	}

	[Fact]
	public void AnUnlockedNodeWithNoArmyWarnsAndStays()
	{
		// The barrack's soldiers fall in a lost battle.
		ToIsland();
		ToBattle(1);
		Attack();
		Do("wait 60", "click ContinueButton", "wait 3");
		OpenMap();
		string s = Do("click Level1", "screen");
		Assert.Contains("\"gui_warning_noarmy\"", s);
		Assert.Contains("(MapMenu on)", s);
		Assert.DoesNotContain("clouds", s);
		NoErrors();
	}

	[Fact]
	public void PortalDefenceButtonAsksAndLoadsTheDefence()
	{
		// Before the city tutorial's defence line is done the portal has no defence button.
		Assert.DoesNotContain("[DefenseButton]", Do(tapPortal, "screen"));
		Do("tap 20 20");

		WinTheFirstDefence();
		string s = Do(tapPortal, "click DefenseButton", "screen");
		Assert.Contains("Description \"gui_towndefense_description\"", s);
		Assert.Contains("[ConfirmCancelButton]", s);
		s = Do("click ConfirmButton", "wait 3", "screen");
		Assert.StartsWith("scene DefenseScene", s);
		Assert.Contains("Label \"gui_def_start\"", s);
		Assert.DoesNotContain("[InteractButton]", s);
		Assert.Contains("Barrack level 1", s);
		Assert.Contains("Champion level 1", s);
		// The barrack blocks its ground: the waves walk around it.
		var barrack = Object.FindObjectOfType<BattleBarrack>();
		Assert.All(AstarPath.active.astarData.gridGraph.GetNodesInArea(barrack.GetBounds()), n => Assert.False(n.Walkable));
		NoErrors();
	}

	[Fact]
	public void DefenceWinsThreeWavesEachPayingItsRewardAndReturnsWithTheLoot()
	{
		WinTheFirstDefence();
		EnterDefence();
		// The city's buildings stand in the defence.
		Assert.Equal(10, Static.instance.uManager.getAllUnits().Count(u => u is BattleBuilding));
		int loot = Loot, gems = PPlayer.resources[ResourceType.Gem], tokens = PPlayer.resources[ResourceType.Token];
		string s = PlayWave();
		Assert.Equal(loot + 50, Loot);
		Assert.Contains("Label \"gui_def_continue\"", s);

		// Waiting between waves past the first wave's 180 s does not lose the defence.
		s = Do("wait 190", "screen");
		Assert.DoesNotContain("(CombatFinal on)", s);
		s = PlayWave();
		Assert.Equal(loot + 125, Loot);
		Assert.Equal(2, Object.FindObjectsOfType<BoatWave>().Length);

		s = PlayWave();
		Assert.Contains("Victory \"Victory\"", s);
		var after = PPlayer.resources.ToDictionary(p => p.Key, p => p.Value);
		Assert.True(Loot == loot + 225 || after[ResourceType.Gem] == gems + 2 || after[ResourceType.Token] == tokens + 1);

		s = Do("click ContinueButton", "wait 3", "screen");
		Assert.StartsWith("scene NewCity", s);
		Assert.Contains("Portal level 1", s);
		Assert.Equal(after, PPlayer.resources);
		NoErrors();
	}

	[Fact]
	public void AWonDefenceLeavesAGuardThatWonItsBattleStanding()
	{
		WinTheFirstDefence();
		// The next island's guard wins its battle.
		Vector3 guard = PointOf(ToIsland(2), "Enemy");
		ToBattle(2);
		Do("click StartButton", "click SurrenderButton", "wait 3", "click ContinueButton", "wait 3");
		EnterDefence();
		PlayWave(); PlayWave();
		Assert.Contains("Victory \"Victory\"", PlayWave());
		Do("click ContinueButton", "wait 3");
		Assert.Equal(guard, PointOf(ToIsland(2), "Enemy"));
		NoErrors();
	}

	[Fact]
	public void SurrenderIsADefeatWithoutReward()
	{
		WinTheFirstDefence();
		EnterDefence();
		var before = PPlayer.resources.ToDictionary(p => p.Key, p => p.Value);
		string s = Do("click StartButton", "click SurrenderButton", "wait 3", "screen");
		Assert.Contains("Defeat \"Defeat\"", s);
		Assert.Equal(before, PPlayer.resources);
		Assert.StartsWith("scene NewCity", Do("click ContinueButton", "wait 3", "screen"));
	}

	[Fact]
	public void FirstDefenceEndsWithItsTutorialAsAVictory()
	{
		// The city tutorial's defence line ends by loading the defence, its line not yet done.
		ToTheFirstDefence();
		PlayWave();
		Assert.Contains("Text \"tutor_defwave_0\"", Do("wait 1", "screen"));
		// However long the dialog is read, the wave's timer does not end the defence.
		string s = Do("wait 200", "click DialogBackground", "wait 1", "click DialogBackground", "wait 3", "screen");
		Assert.Contains("Victory \"Victory\"", s);
		Do("click ContinueButton", "wait 3");
		Assert.Contains("[DefenseButton]", Do(tapPortal, "screen"));
		NoErrors();
	}

	[Fact]
	public void ASpellIsChosenInADefenceWave()
	{
		ToTheFirstDefence();
		Assert.Equal("", Do("click StartButton", "click Spells/CombatIcon 0/SelectButton"));
		NoErrors();
	}

	[Fact]
	public void AWaveComesAshoreBesideItsOwnBoat()
	{
		ToTheFirstDefence();
		// Seed 1: the wave's boat comes from the west.
		Random.seed = 1;
		string s = Do("click StartButton", "screen");
		Vector3 boat = Object.FindObjectsOfType<BoatWave>().Single().transform.position + new Vector3(2, 0, 2);
		Vector3[] goblins = Positions(s, "GoblinMelee|GoblinRanged");
		Assert.NotEmpty(goblins);
		// On land just off the boat's 4 x 4 square.
		foreach (Vector3 g in goblins)
			Assert.InRange(Mathf.Max(Mathf.Abs(g.x - boat.x), Mathf.Abs(g.z - boat.z)) - 2, 0.01f, 1.5f);
		NoErrors();
	}
}
