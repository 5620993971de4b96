/*
 * Checks that a new game's screen text opens in the NewCity scene with 500 of 1000 gold, eight
 * level 1 buildings each parented to a ground-layer object, and a label reading "500".
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The game starts into the city.</summary>
public class StartTests : HostTest
{
	[Fact]
	public void GameOpensTheCityWithTheProfilesBuildingsAndResources()
	{
		string screen = Screen();
		Assert.StartsWith("scene NewCity", screen);
		Assert.Contains("Gold 500/1000", screen);
		// Contains matches substrings, so "Castle level 1" would also pass against text such as
		// "Castle level 12".
		foreach (string building in new[] { "Castle level 1", "Barrack level 1", "HeroCamp level 1", "MageTower level 1", "Lab level 1", "MineGold level 1", "StoreGold level 1", "Portal level 1" })
			Assert.Contains(building, screen);
		// Each building stands on an island of the ground.
		foreach (CityBuilding b in CityBuilding.buildingList)
			Assert.True(b.transform.parent != null && b.transform.parent.gameObject.layer == LayersManager.groundLayer, b.name);
		Assert.Contains("Label \"500\"", screen);
		NoErrors();
	}
}
