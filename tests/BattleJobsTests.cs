using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>A generated battle, opened from the next island's guard, played by typed commands.</summary>
public class BattleJobsTests : HostTest
{
	static BattleUManager Units { get { return Static.instance.uManager as BattleUManager; } }

	static DamageDealer[] Team(UnitTeam team) { return Units.getUnitsByTeam(team).Where(u => u).ToArray(); }

	/// <summary>The text of the label on the interface object at that "parent/object" path.</summary>
	static string Label(string path)
	{
		return Object.FindObjectsOfType<UILabel>().First(l => l.transform.parent.parent.name + "/" + l.transform.parent.name == path).text;
	}

	/// <summary>Opens the battle as a player does, from the next island's guard; the seed fixes its generated map.</summary>
	string Battle(int seed)
	{
		if (Application.loadedLevelName != "ExploreNextGen") ToIsland();
		return ToBattle(seed);
	}

	/// <summary>Land under the point or within 0.2 of it (a foot on the shore).</summary>
	static bool OnLand(Vector3 p)
	{
		return new[] { Vector3.zero, Vector3.right, -Vector3.right, Vector3.forward, -Vector3.forward }.Any(d => HasGround(p + d * 0.2f));
	}

	[Fact]
	public void BattleMapIsGeneratedWithIslandsDefendersTowersWallsAndLoot()
	{
		string s = Battle(2);
		Assert.StartsWith("scene BattleNextGen", s);
		foreach (string part in new[] { "[StartButton]", "[RetreatButton]", "OrcCamp level 1", "GoblinMelee level 1", "GoblinRanged level 1", "ArrowTower level 1", "Wall level 1", "MineWood level 1" })
			Assert.Contains(part, s);
		Assert.DoesNotContain("Attackers", s);
		Assert.True(Team(UnitTeam.Defenders).Length > 20);
		// The units stand on the generated islands, which the walkable grid covers.
		Assert.True(Object.FindObjectsOfType<Collider>().Count(c => c.gameObject.layer == LayersManager.groundLayer) > 10);
		foreach (DamageDealer d in Team(UnitTeam.Defenders))
			Assert.True(AstarPath.active.astarData.gridGraph.GetNearest(d.transform.position).Walkable);
		NoErrors();
	}

	[Fact]
	public void TroopsOfTheBarrackAndTheHeroLandByBoat()
	{
		Battle(2);
		// The landing highlight's squares cover only its band of water along the shores.
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		var band = (bool[,])typeof(HighlightArea).GetField("highlight", flags).GetValue(HighlightArea.instance);
		var nodes = (Pathfinding.GraphNode[,])typeof(HighlightArea).GetField("nodes", flags).GetValue(HighlightArea.instance);
		Vector3[] corners = HighlightArea.instance.GetComponent<MeshFilter>().sharedMesh.vertices;
		for (int q = 0; q < corners.Length; q += 4)
			for (int x = 0; x < nodes.GetLength(0); x++)
				for (int z = 0; z < nodes.GetLength(1); z++)
				{
					Vector3 p = (Vector3)nodes[x, z].position;
					if (p.x > corners[q].x && p.x < corners[q + 3].x && p.z > corners[q].z && p.z < corners[q + 3].z)
						Assert.True(band[x, z], p + " is not by a shore");
				}
		string s = Do("click StartButton", "screen");
		Assert.Contains("Timer \"3:00\"", s);
		Assert.DoesNotContain("[StartButton]", s);
		s = Do("click Barracks/CombatIcon 0/SelectButton", TapWater(), "screen");
		Assert.Equal(8, Team(UnitTeam.Attackers).Length);
		Assert.Equal(5, s.Split('\n').Count(l => l.Contains("Swordman level 1") && l.Contains("Attackers")));
		Assert.Equal(3, s.Split('\n').Count(l => l.Contains("Crossbow level 1") && l.Contains("Attackers")));
		// The barrack's button is spent: a second tap lands nobody.
		s = Do("click Barracks/CombatIcon 0/SelectButton", TapWater(6), "screen");
		Assert.Equal(8, Team(UnitTeam.Attackers).Length);
		s = Do("click Heroes/CombatIcon 0/SelectButton", TapWater(6), "screen");
		Assert.Contains("Champion level 1", s);
		Assert.Equal(9, Team(UnitTeam.Attackers).Length);
		NoErrors();
	}

	[Fact]
	public void TwoSpellsAreCastWithManaAndEachCastCostsMore()
	{
		// The mage tower's second slot gets the fireball.
		Do("tap -0.5 3.5", "click InteractButton", "click KnownSpells/KnownSpellIcon 1/AddSpellButton", "click CloseButton");
		Battle(2);
		Attack();
		Assert.Equal("4", Label("Spells/CombatIcon 0"));
		Assert.Equal("5", Label("Spells/CombatIcon 1"));
		for (int i = 0; i < 40 && Units.mana < 15; i++) Do("wait 1");

		// Mana spent, seen through the handler the combat menu listens with.
		var spent = new System.Collections.Generic.List<int>();
		int last = Units.mana;
		BattleUManager.ManaEventHandler menu = Units.onManaChanged;
		Units.onManaChanged = m => { if (m < last) spent.Add(last - m); last = m; menu(m); };
		Vector3 hero = FindUnit("Champion").transform.position;
		Do("click Spells/CombatIcon 0/SelectButton", Tap(hero), Tap(hero));
		Assert.Equal("8", Label("Spells/CombatIcon 0"));
		string s = Do("click Spells/CombatIcon 1/SelectButton", Tap(Team(UnitTeam.Defenders).First(d => !(d is Wall)).transform.position), "screen");
		Assert.Equal(new[] { 4, 6, 5 }, spent);
		Assert.Equal("8", Label("Spells/CombatIcon 1"));
		Assert.Contains("ManaLabel \"" + Units.mana + "\"", s);
		Assert.Equal(3, s.Split('\n').Count(l => l.Contains("Spell level 1")));
		NoErrors();
	}

	[Fact]
	public void UnitsFindTargetsJumpTheirWallsAndLeaveGravesGhostsAndRuins()
	{
		// Seed 54: the goblins' camp stands behind a row of walls at x 6.5; the boats land beyond it.
		Battle(54);
		Attack();
		Do("wait 3");
		Assert.Contains(Object.FindObjectsOfType<Healthbar>(), h => h.GetComponent<UISlider>().value < 1);
		bool ghosts = false, over = false;
		for (int i = 0; i < 160 && !GUIManager.inCombatFinal; i++)
		{
			string s = Do("wait 0.5", "screen");
			ghosts |= s.Contains("Ghost");
			over |= Team(UnitTeam.Defenders).Any(d => d is Attacker && d.transform.position.x > 8);
		}
		// The defenders came out over their walls, which still stand whole.
		Assert.True(over);
		Assert.All(Team(UnitTeam.Defenders).Where(d => d is Wall), w => Assert.Equal(100, w.HP));
		Assert.True(ghosts);
		string end = Screen();
		Assert.Contains("Grave x", end);
		Assert.Contains("Ruins 3 x1", end);
		Assert.DoesNotContain("OrcCamp", end);
		NoErrors();
	}

	[Fact]
	public void LootFromBuildingsAndManaFromKillsReachTheBars()
	{
		Battle(17);
		var store = (LootableBuilding)FindUnit("StoreGold");
		int stored = store.amount;
		DamageDealer[] defenders = Team(UnitTeam.Defenders);
		Attack();
		for (int i = 0; i < 60 && store.amount == stored; i++) Do("wait 1");
		// The bar counts up to the loot over a few frames.
		for (int i = 0; i < 20 && Label("Loot/GoldLoot") != Units.resourcesLoot[ResourceType.Gold].ToString(); i++) Engine.Frame();
		string s = Screen();
		// The store gives up its gold as it is hit; the goblins drop theirs as they fall.
		int gold = Units.resourcesLoot[ResourceType.Gold];
		Assert.InRange(stored - store.amount, 1, gold);
		Assert.Equal(gold.ToString(), Label("Loot/GoldLoot"));
		// A bar with no loot stands empty.
		Assert.Equal(0f, Object.FindObjectsOfType<ResourceBar>().Single(b => b.name == "WoodLoot").progress.value);
		Assert.Contains("Gold " + (500 + gold) + "/1000", s);
		// A fallen building gives 3 mana, any other defender 1.
		var fallen = defenders.Where(d => !d && !(d is Wall)).ToArray();
		Assert.Equal(fallen.Count(d => d is Attacker) + 3 * fallen.Count(d => !(d is Attacker)), Units.mana);
		Assert.Contains("ManaLabel \"" + Units.mana + "\"", s);
		NoErrors();
	}

	[Fact]
	public void VictoryShowsLootAndCasualtiesGivesTheHeroExperienceAndContinueGoesBack()
	{
		Battle(17);
		Attack();
		string s = WaitForResult();
		Assert.Contains("Victory \"Victory\"", s);
		var barrack = PItem.GetAll<PBarrack>()[0];
		int lost = 8 - barrack.units.Sum(st => st.amount);
		Assert.True(lost > 0);
		Assert.Contains("Amount \"" + Units.victims[barrack.units[0].id] + "\"", s);
		Assert.Contains("Label \"" + Units.resourcesLoot[ResourceType.Gold] + "\"", s);
		Assert.True(PItem.GetAll<PHeroCamp>()[0].hero.curExp > 0);

		// Back on the island, the beaten guard has left a chest; the survivors are home.
		s = Do("click ContinueButton", "wait 4", "screen");
		Assert.StartsWith("scene ExploreNextGen", s);
		Assert.False(GUIManager.inMap);
		Assert.Single(Regex.Matches(s, "  Enemy at"));
		s = Do("click GoHomeButton", "wait 4", "screen");
		Assert.Equal(8 - lost, s.Split('\n').Count(l => l.Contains("Swordman level") || l.Contains("Crossbow level")));
		NoErrors();
	}

	[Fact]
	public void DefeatWhenTheAttackersFallAndWhenTimeRunsOut()
	{
		Battle(2);
		string s = Do("click StartButton", "wait 170", "screen");
		Assert.Contains("Timer \"0:1", s);
		s = Do("wait 13", "screen");
		Assert.Contains("Defeat \"Defeat\"", s);
		Assert.Contains("NoCasualtiesLabel", s);
		Assert.StartsWith("scene NewCity", Do("click ContinueButton", "wait 3", "screen"));

		Battle(1);
		Attack();
		s = WaitForResult(60);
		Assert.Contains("Defeat \"Defeat\"", s);
		Assert.True(BattleSManager.combatTimeLeft > 60);
		Assert.All(PItem.GetAll<PBarrack>()[0].units, st => Assert.Equal(0, st.amount));
		// The fallen hero respawns at his camp.
		Assert.True(Production.GetHeroRespawnTime(PItem.GetAll<PHeroCamp>()[0]) > 0);
		Assert.StartsWith("scene NewCity", Do("click ContinueButton", "wait 3", "screen"));
		NoErrors();
	}

	[Fact]
	public void RetreatLeavesBeforeTheFightAndSurrenderEndsItAsItStands()
	{
		Battle(2);
		// Retreat goes back to the island, the army whole.
		string s = Do("click RetreatButton", "wait 4", "screen");
		Assert.StartsWith("scene ExploreNextGen", s);
		Assert.Equal(8, PItem.GetAll<PBarrack>()[0].units.Sum(st => st.amount));

		Battle(2);
		Attack();
		Do("wait 25");
		s = Do("click SurrenderButton", "screen");
		Assert.Contains("Defeat \"Defeat\"", s);
		// The fight stops where it stood: no one walks, shoots or falls any more.
		int[] hp = Team(UnitTeam.Attackers).Select(u => u.HP).ToArray();
		s = Do("wait 5", "screen");
		Assert.Equal(hp, Team(UnitTeam.Attackers).Select(u => u.HP).ToArray());
		Assert.DoesNotContain(" walk\n", s);
		Assert.StartsWith("scene NewCity", Do("click ContinueButton", "wait 3", "screen"));
		NoErrors();
	}

	[Fact]
	public void SpellWithoutManaAndBoatOnLandAreRefusedWithAWarning()
	{
		Battle(2);
		Vector3 camp = FindUnit("OrcCamp").transform.position;
		string s = Do("click StartButton", "click Spells/CombatIcon 0/SelectButton", Tap(camp), "screen");
		Assert.Contains("\"gui_warning_nomana\"", s);
		Assert.Contains("ManaLabel \"0\"", s);
		Assert.DoesNotContain("Spell level", s);
		s = Do(TapWater(), "screen");
		Assert.Contains("\"gui_warning_wrongplace\"", s);

		s = Do("click Barracks/CombatIcon 0/SelectButton", Tap(camp), "screen");
		Assert.Contains("\"gui_warning_wrongplace\"", s);
		Assert.Empty(Team(UnitTeam.Attackers));
		// The barrack stays chosen: its boat lands on the water.
		Do(TapWater());
		Assert.Equal(8, Team(UnitTeam.Attackers).Length);
		NoErrors();
	}

	[Fact]
	public void BattleIsLostWhenTheHeroFallsAfterTheTroops()
	{
		Battle(2);
		Attack();
		foreach (DamageDealer troop in Team(UnitTeam.Attackers).Where(u => u.pData is PUnitStack)) troop.TakeDamage(1000);
		Assert.False(GUIManager.inCombatFinal, Do("wait 3", "screen"));
		((DamageDealer)FindUnit("Champion")).TakeDamage(1000);
		Assert.Contains("Defeat \"Defeat\"", Do("wait 3", "screen"));
		NoErrors();
	}

	[Fact]
	public void UnitsInABattleWalkOnlyOnTheIslands()
	{
		// Seed 193: the boats land east of the camp; the troops meet the goblins by the shore.
		Battle(193);
		Attack();
		for (int i = 0; i < 40 && !GUIManager.inCombatFinal; i++)
			foreach (Vector3 p in Positions(Do("wait 0.5", "screen"), "Swordman|Crossbow|Champion|GoblinMelee|GoblinRanged"))
				Assert.True(OnLand(p), p.ToString());
		NoErrors();
	}

	[Fact]
	public void TroopsLandOnTheShoreNotOnAWall()
	{
		// Seed 27: walls stand on the shore nearest to the boat.
		Battle(27);
		string s = Do("click StartButton", "click Barracks/CombatIcon 0/SelectButton", TapWater(), "screen");
		Vector3[] troops = Positions(s, "Swordman|Crossbow"), walls = Positions(s, "Wall");
		Assert.Equal(8, troops.Length);
		foreach (Vector3 t in troops)
			Assert.All(walls, w => Assert.True(Mathf.Max(Mathf.Abs(t.x - w.x), Mathf.Abs(t.z - w.z)) > 0.5f, t + " on the wall at " + w));
		NoErrors();
	}
}
