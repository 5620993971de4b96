using System.Linq;
using Xunit;

/// <summary>The game's database (Item, Data) and the default profile (PItem), as the started game holds them.</summary>
public class DataModelTests : HostTest
{
	[Fact]
	public void TheDatabaseFindsEachEntryByItsOwnIdAndEachKindWithItsSubkinds()
	{
		var all = Item.GetAll<Data>();
		Assert.Equal(all.Count, all.Select(d => d.ID).Distinct().Count());
		Assert.All(all, d => Assert.Same(d, Data.GetByID(d.ID)));
		Assert.Null(Data.GetByID(5));
		var buildings = Item.GetAll<CityBuildingData>().Select(d => d.GetType()).ToList();
		foreach (var kind in new[] { typeof(CityBuildingData), typeof(BarrackData), typeof(MineData), typeof(StorageData), typeof(MageTowerData) })
			Assert.Contains(kind, buildings);
		Assert.Contains(Item.GetAll<BuildingData>(), d => d is WallData);
		Assert.Contains(Item.GetAll<BuildingData>(), d => d is TowerData);
	}

	[Fact]
	public void APriceReadFromTheAssetKeepsItsResourcesAndReadsZeroForTheOthers()
	{
		EnumDictionary price = (Data.GetByID((int)ID.Castle) as CityUnitData).price[1];
		Assert.Equal(300, price[ResourceType.Gold]);
		Assert.Equal(200, price[ResourceType.Wood]);
		Assert.Equal(0, price[ResourceType.Stone]);
		Assert.Equal(new[] { 200, 0, 0, 300, 0, 0 }, Production.ResourceDictionaryToArray(price));
	}

	[Fact]
	public void TheDefaultProfilesItemsAreFoundByTheirKindAndEachNamesADatabaseEntry()
	{
		var buildings = PItem.GetAll<PBuilding>();
		Assert.Equal(10, buildings.Count);
		Assert.All(buildings, b => Assert.IsAssignableFrom<CityBuildingData>(b.data));
		Assert.Equal(new[] { ResourceType.Gold, ResourceType.Wood }, PItem.GetAll<PMine>().Select(m => m.type));
		Assert.Equal(2, PItem.GetAll<PStore>().Count);
		Assert.Equal(1, Production.castleLevel);
		Assert.IsType<CityUnitData>(PItem.GetAll<PHeroCamp>().Single().hero.data);
		Assert.All(PItem.GetAll<PBarrack>().Single().units, s => Assert.IsType<CityMeleeData>(s.data));
		Assert.NotNull(Production.labs);
		Assert.Equal(20, Production.mageTower.availableSpells[0]);
		Assert.Equal(20, PPlayer.resources[ResourceType.Gem]);
	}
}
