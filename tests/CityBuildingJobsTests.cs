/*
 * Plays the city's building work from its starting state and checks payments, storage limits,
 * selection, placement, moves, cancels, upgrades, collection and the shop's copy limit. Play
 * splits one pipe-separated string into Do's commands and appends screen, so every call returns
 * the screen after its last step. The static helpers read sprite names straight from scene
 * objects, for checks the screen text does not carry. Sums below start from the 500 wood and the
 * 20 gems the tests begin with.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The city's buildings, played from the start; then the rules they rest on.</summary>
public class CityBuildingJobsTests : HostTest
{
	/// <summary>
	/// Selects the gold store at (-6.5, -0.5), starts its upgrade and closes the window; one test
	/// strips the close step so the next prompt stays on screen.
	/// </summary>
	const string upgradeStoreGold = "tap -6.5 -0.5|click InfoButton|click UpgradeButton|click CloseButton";

	string Play(string commands) { return Do(commands.Split('|').Concat(new[] { "screen" }).ToArray()); }

	static string Shown(Component c) { return c.GetComponent<UI2DSprite>().sprite2D.name; }

	static string StoreSprite(string store)
	{
		// The store's fill state is the sprite name on its child found by Search("good"), taken
		// from the first store with that name.
		return Store.storeList.First(s => s.name == store).transform.Search("good").GetComponent<SpriteRenderer>().sprite.name;
	}

	static string[] CastlePreview()
	{
		// Gives the sprite names of every BuildingIcon's Icon child; tests compare them as an
		// ordered array, so they rely on the order FindObjectsOfType returns.
		return Object.FindObjectsOfType<BuildingIcon>().Select(i => Shown(i.transform.Find("Icon"))).ToArray();
	}

	[Fact]
	public void ResourceBarsFollowAPaymentAndANewStorageLimit()
	{
		// The castle's upgrade pays gold and, to free the builder, finishes the gold store's upgrade.
		string s = Play(upgradeStoreGold + "|tap 0 0|click InteractButton|click UpgradeButton|click BuyButton|wait 3");
		// The finished store upgrade raised the gold limit from 1000 to 2000, so the bar's
		// progress is 200 / 2000 = 0.1, compared to three decimals.
		Assert.Contains("Gold 200/2000", s);
		ResourceBar gold = Object.FindObjectsOfType<ResourceBar>().First(b => b.name == "GoldBar");
		Assert.Equal("200", gold.transform.Find("Label").GetComponent<UILabel>().text);
		Assert.Equal(0.1f, gold.progress.value, 3);
		// The bar has settled: its icon stopped pumping.
		Assert.Equal(Vector3.one, gold.transform.Find("Icon").localScale);
		NoErrors();
	}

	[Fact]
	public void TappingABuildingSelectsItAndEmptyGroundDeselects()
	{
		string s = Play("tap -3.5 -0.5");
		Assert.Contains("Title \"HumanCamp_name, level 1\"", s);
		Assert.Contains("[InteractButton]", s);
		Assert.Contains("[InfoButton]", s);
		Assert.Contains("Level \"Level 1\"", s);
		// The castle's window opens through its interact button; it has no info button.
		s = Play("tap 0 0");
		Assert.Contains("Title \"Castle_name, level 1\"", s);
		Assert.DoesNotContain("[InfoButton]", s);
		// (10.5, 3.5) is empty ground: tapping it clears the selection and its buttons.
		s = Play("tap 10.5 3.5");
		Assert.DoesNotContain("Castle_name", s);
		Assert.DoesNotContain("[InteractButton]", s);
		NoErrors();
	}

	[Fact]
	public void TwoBuildingsOfDifferentKindsAreBoughtPlacedAndBuilt()
	{
		string s = Play("click ShopButton|click EconomyTab");
		Assert.Contains("Name \"Mine_Gold_name\"", s);
		// One gold mine stands and the castle allows two, hence Limit 1/2.
		Assert.Contains("Limit \"1/2\"", s);
		Assert.Contains("Badge \"2\"", s);
		s = Play("click BuildingCard 2/Background|click ConfirmBuildButton");
		// The mine costs 50 wood (500 to 450), lands on the free cell (3.5, -0.5) with 59 or 60
		// seconds left and brings a worker.
		Assert.Contains("Wood 450/1000", s);
		Assert.Matches(@"MineGold level 0 at \(3.5, -0.5\) constructing, (59|60)s left", s);
		Assert.Contains("Worker level 1", s);
		// After 61 seconds the first mine is done and card 3 puts a wood mine on the next free
		// cell, (2.5, 3.5); once both are built, no worker is left.
		s = Play("wait 61|click ShopButton|click EconomyTab|click BuildingCard 3/Background|click ConfirmBuildButton|wait 61");
		Assert.Contains("MineGold level 1 at (3.5, -0.5)", s);
		Assert.Contains("MineWood level 1 at (2.5, 3.5)", s);
		Assert.Contains("Gold 450/1000", s);
		Assert.DoesNotContain("Worker", s);
		NoErrors();
	}

	[Fact]
	public void ANewConstructionIsSelectedByATapAndCancelledWithItsTitle()
	{
		// Tapping the new site selects it, with a cancel button under its title.
		string s = Play("click ShopButton|click EconomyTab|click BuildingCard 2/Background|click ConfirmBuildButton|tap 3.5 -0.5");
		Assert.Contains("Title \"Mine_Gold_name\"", s);
		Assert.Contains("[CancelButton]", s);
		s = Play("click CancelButton");
		Assert.DoesNotContain("MINE_GOLD_NAME", s);
		// Cancelling refunds all 50 wood, back to 500.
		Assert.Contains("Wood 500/1000", s);
		// The mine leaves the profile too: the shop counts one again, and it doesn't come back after a trip.
		Assert.Contains("Name \"Mine_Gold_name\"\n  Limit \"1/2\"", Play("click ShopButton|click EconomyTab"));
		Do("click CloseButton");
		ToIsland();
		Assert.DoesNotContain("(3.5, -0.5)", Do("click GoHomeButton", "wait 6", "screen"));
		NoErrors();
	}

	[Fact]
	public void AnUpgradeIsCancelledWithARefundThenFinishedNowWithGems()
	{
		string s = Play("tap -0.5 -6.5|click InfoButton|click UpgradeButton|click CloseButton|tap -0.5 -6.5");
		// Upgrading the mine at (-0.5, -6.5) costs 100 wood (500 to 400) and lasts two minutes:
		// 1xx seconds left, shown as 1m 5xs or, by rounding, 2m 0s, with a 2-gem finish price.
		Assert.Contains("Wood 400/1000", s);
		Assert.Matches(@"MineGold level 1 at \(-0.5, -6.5\) upgrading, 1\d\ds left", s);
		Assert.Matches("Label \"(1m 5\\d|2m 0)s\"", s);
		Assert.Contains("BoostLabel \"2\"", s);
		s = Play("click CancelButton");
		// The cancel refunds the full 100 wood.
		Assert.Contains("Wood 500/1000", s);
		Assert.DoesNotContain("upgrading", s);
		s = Play("click InfoButton|click UpgradeButton|click CloseButton|tap -0.5 -6.5|click FinishButton");
		// A second upgrade is finished for the 2 gems shown, so level 2 appears at once and gems
		// fall from 20 to 18.
		Assert.Contains("Description \"Finish now for 2 gems?\"", s);
		s = Play("click BuyButton");
		Assert.Contains("MineGold level 2", s);
		Assert.Contains("Level \"Level 2\"", s);
		Assert.Contains("Gem 18", s);
		NoErrors();
	}

	[Fact]
	public void ASelectedBuildingIsDraggedToAFreePlaceButNotOntoAnother()
	{
		// Dropping at (3.6, -0.6) leaves the mine at (3.5, -0.5): the drop snaps to the cell
		// center.
		Assert.Contains("MineGold level 1 at (3.5, -0.5)", Play("tap -0.5 -6.5|drag -0.5 -6.5 3.6 -0.6"));
		// Over the castle's island the drop is refused and the mine goes back.
		Assert.Contains("MineGold level 1 at (3.5, -0.5)", Play("drag 3.5 -0.5 0.6 -0.6"));
		NoErrors();
	}

	[Fact]
	public void AMovedBuildingStaysWhereItWasPutAfterATripToAnIsland()
	{
		Play("tap -0.5 -6.5|drag -0.5 -6.5 3.6 -0.6");
		ToIsland();
		// The trip reloads the city in scene NewCity, and the mine comes back at its dropped
		// place, so the move must be kept in the profile.
		string s = Play("click GoHomeButton|wait 5");
		Assert.StartsWith("scene NewCity", s);
		Assert.Contains("MineGold level 1 at (3.5, -0.5)", s);
		NoErrors();
	}

	[Fact]
	public void AMinesResourcesAreCollectedUpToTheStorageLimit()
	{
		Assert.Contains("Gold 510/1000", Play("wait 61|tap -0.5 -6.5"));
		WaitLong(3000);
		string s = Play("click InteractButton|wait 1");
		// After the long wait, collecting stops at the store's 1000 limit.
		Assert.Contains("Gold 1000/1000", s);
		Assert.Contains("ResCount \"10\"", s);
		// The mine's notification stays, turned red: the storage is full.
		var note = Object.FindObjectsOfType<FloatingNotification>().First(n => n.bindedObject.name == "MineGold");
		// Only the green channel is compared, to two decimals: 0 while the store is full, 1 once
		// the bigger store is done.
		Assert.Equal(0f, note.GetComponent<UI2DSprite>().color.g, 2);
		// A bigger store turns it back as soon as its upgrade is done.
		Play(upgradeStoreGold + "|tap -6.5 -0.5|click FinishButton|click BuyButton");
		Assert.Equal(1f, note.GetComponent<UI2DSprite>().color.g, 2);
		NoErrors();
	}

	[Fact]
	public void AStorageShowsHowFullItIs()
	{
		// The sprite suffix drops from 2 to 1 once the castle upgrade leaves 200 of 1000 gold; the
		// wood store, holding 500 of 1000, shows suffix 1.
		Assert.Equal("StoreGold_2", StoreSprite("StoreGold"));
		Assert.Contains("Gold 200/1000", Play("tap 0 0|click InteractButton|click UpgradeButton"));
		Assert.Equal("StoreGold_1", StoreSprite("StoreGold"));
		Assert.Equal("StoreWood_1", StoreSprite("StoreWood"));
		NoErrors();
	}

	[Fact]
	public void CastleInfoShowsWhatItsNextLevelUnlocks()
	{
		string s = Play("tap 0 0|click InteractButton");
		Assert.Contains("Title \"Castle_name\"", s);
		Assert.Equal(new[] { "Barrack_icon", "StoreGold_icon", "StoreWood_icon" }, CastlePreview());
		s = Play("click UpgradeButton|click FinishNowButton|click BuyButton");
		Assert.Contains("Castle level 2", s);
		Assert.Contains("Amount \"2\"", s);
		// Once the upgrade is finished with gems (Castle level 2), the preview holds a different
		// list of four icons.
		Assert.Equal(new[] { "Barrack_icon", "HeroCamp_icon", "MineGold_icon", "MineWood_icon" }, CastlePreview());
		NoErrors();
	}

	// ---- rules and error paths ----

	[Fact]
	public void BuyingWithoutEnoughResourcesOrGemsBuildsNothing()
	{
		// The castle, the barrack (its missing gold bought) and the gold store upgraded one after another spend the gold and 14 gems.
		string s = Play("tap 0 0|click InteractButton|click UpgradeButton|click CloseButton|tap -3.5 -0.5|click InfoButton|click UpgradeButton|click BuyButton|click CloseButton|"
			+ "tap -6.5 -0.5|click InfoButton|click UpgradeButton|click BuyButton|click CloseButton|click ShopButton|click EconomyTab|click BuildingCard 3/Background|click ConfirmBuildButton");
		// The three buys take gems from 20 to 6, and the wood mine's prompt then asks for 7.
		Assert.Contains("Description \"Buy the missing resources and finish the work in progress for 7 gems?\"", s);
		Assert.Contains("Label \"50\"", s);
		// Six gems cannot buy it: the bank is offered and the construction goes.
		s = Play("click BuyButton");
		Assert.Contains("Title \"gui_banktransition_title\"", s);
		Assert.DoesNotContain("[ConfirmBuildButton]", s);
		// Single counts only the wood mine that already stood: the refused construction is
		// removed, not left unbuilt.
		Assert.Single(CityBuilding.buildingList, b => b.name == "MineWood");
		Assert.Contains("Gold 0/1000", s);
		Assert.Contains("Gem 6", s);
		NoErrors();
	}

	[Fact]
	public void ANewBuildingOnAnOccupiedPlaceIsRefused()
	{
		// (0.5, -0.5) is the castle's place, so the confirm is refused with the wrong-place
		// warning, the confirm button stays and no wood is taken; moving to the free (3.5, -0.5)
		// then succeeds.
		string s = Play("click ShopButton|click EconomyTab|click BuildingCard 2/Background|drag 3.5 -0.5 0.5 -0.5|click ConfirmBuildButton");
		Assert.Contains("Message0 \"gui_warning_wrongplace\"", s);
		Assert.Contains("[ConfirmBuildButton]", s);
		Assert.Contains("Wood 500/1000", s);
		Assert.Contains("constructing", Play("drag 0.5 -0.5 3.5 -0.5|click ConfirmBuildButton"));
		NoErrors();
	}

	[Fact]
	public void ASecondUpgradeFinishesTheBuildersWorkForGems()
	{
		// Without the close step the store's upgrade is asked while the builder is still on the
		// mine's upgrade, which brings the 2-gem prompt to finish that work first.
		string s = Play("tap -0.5 -6.5|click InfoButton|click UpgradeButton|click CloseButton|" + upgradeStoreGold.Replace("|click CloseButton", ""));
		Assert.Contains("Description \"Finish the work in progress now for 2 gems?\"", s);
		// Buying finishes the mine at level 2, then starts the store's upgrade; 2 gems take 20 to
		// 18.
		s = Play("click BuyButton");
		Assert.Contains("MineGold level 2", s);
		Assert.Contains("StoreGold level 1 at (-6.5, -0.5) upgrading", s);
		Assert.Contains("Wood 200/1000 Stone 150", s);
		Assert.Contains("Gem 18", s);
		NoErrors();
	}

	[Fact]
	public void TheShopOffersNoMoreCopiesThanTheCastleAllows()
	{
		string s = Play("click ShopButton|click EconomyTab|click BuildingCard 2/Background|click ConfirmBuildButton|click ShopButton|click EconomyTab");
		// With a second gold mine placed the limit reads 2/2; its card then opens no placement,
		// and exactly two MineGold entries exist.
		Assert.Contains("Limit \"2/2\"", s);
		Assert.Contains("Badge \"1\"", s);
		s = Play("click BuildingCard 2/Background");
		Assert.DoesNotContain("[ConfirmBuildButton]", s);
		Assert.Equal(2, CityBuilding.buildingList.Count(b => b.name == "MineGold"));
		NoErrors();
	}
}
