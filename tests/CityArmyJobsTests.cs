/*
 * Plays the city from its starting state through the inherited Do helper, then checks the screen
 * text, the production data and unit positions. It covers the barrack queue, lab and mage tower
 * upgrades, the hero's respawn and gem purchases. Screen text is matched as plain substrings, as
 * regexes or with Count. The bank test shows 20 gems untouched, so the gem sums below start from
 * 20.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Barracks, lab, mage tower, hero camp and bank, played from the start.</summary>
public class CityArmyJobsTests : HostTest
{
	/// <summary>
	/// Counts non-overlapping literal matches; Escape keeps characters such as the plus in Amount
	/// "+1" from acting as regex syntax.
	/// </summary>
	static int Count(string screen, string text) { return Regex.Matches(screen, Regex.Escape(text)).Count; }

	/// <summary>
	/// Looks units up by exact name in the unit manager; the truth test on u drops entries that
	/// evaluate false before their name is read.
	/// </summary>
	static Unit[] Units(string name) { return Static.instance.uManager.getAllUnits().Where(u => u && u.name == name).ToArray(); }

	[Fact]
	public void BarrackTrainsTwoKindsCancelsOneWithRefundAndFinishesTheQueueWithGems()
	{
		Do("tap -3.5 -0.5", "click InteractButton");
		Assert.Contains("Capacity \"8/10\"", Screen());
		// The barrack starts at 8 of 10 places, and one unit of kind 0 plus one of kind 1 make 10.
		// The second click on kind 1 is therefore refused with the capacity warning, leaving two
		// queue entries with a +1 badge each.
		string s = Do("click Units/UnitIcon 0/Portrait", "click Units/UnitIcon 1/Portrait", "click Units/UnitIcon 1/Portrait", "screen");
		Assert.Contains("Message0 \"gui_warning_nobarrackcapacity\"", s);
		Assert.Contains("Capacity \"10/10\"", s);
		Assert.Contains("Gold 475/1000", s);
		Assert.Equal(2, Count(s, "Amount \"+1\""));

		Do("wait 10");
		var head = GUIBarrackWindow.instance.tUnitIcons.list[0] as TrainingUnitIcon;
		// One unit trains in about 60 seconds (wait 61 finishes one in the queue test), so after
		// 10 seconds the head's progress is near 10 / 60, about 0.17.
		Assert.InRange(head.progress.value, 0.1f, 0.3f);
		// Cancelling the second entry refunds its 15 gold (475 to 490) and frees its place (9/10).
		// Only the head is left, with about 60 - 10 = 50 seconds, hence a total wait of 4x or 5x
		// seconds.
		s = Do("click Queue/TrainingUnitIcon 1/CancelUnitButton", "screen");
		Assert.Contains("Gold 490/1000", s);
		Assert.Contains("Capacity \"9/10\"", s);
		Assert.Matches("TotalWait \"[45]\\ds\"", s);

		// Finishing the single queued unit costs 1 gem (20 to 19), the wait line disappears and
		// the swordman count rises from 5 to 6.
		s = Do("click FinishQueueButton", "screen");
		Assert.Contains("Description \"Finish now for 1 gems?\"", s);
		s = Do("click BuyButton", "screen");
		Assert.Contains("Gem 19", s);
		Assert.Contains("Amount \"6\"", s);
		Assert.DoesNotContain("TotalWait", s);
		Assert.Equal(6, Count(s, "Swordman level 1"));

		// The new soldier walks about near the barrack.
		Unit recruit = Units("Swordman").Last();
		// The position is copied before the wait since Vector3 is a struct; the 4-unit radius is
		// measured from the barrack's tap point at height 0.
		Vector3 before = recruit.transform.position;
		Do("wait 5");
		Assert.NotEqual(before, recruit.transform.position);
		Assert.InRange(Vector3.Distance(recruit.transform.position, new Vector3(-3.5f, 0, -0.5f)), 0, 4);
		NoErrors();
	}

	[Fact]
	public void AQueueFinishedAtOnceLeavesNoTickingIconBehind()
	{
		// The queue is bought out, the window closed and the city left through tapPortal at once;
		// the test passes only if no error is logged in the next three seconds.
		Do("tap -3.5 -0.5", "click InteractButton", "click Units/UnitIcon 0/Portrait", "click Units/UnitIcon 0/Portrait",
			"click FinishQueueButton", "click BuyButton", "click CloseButton", tapPortal, "wait 3");
		NoErrors();
	}

	[Fact]
	public void BrowsingBarracksShowsEachBarracksOwnUnits()
	{
		// A second barrack needs castle level 2; it is bought in the shop and built.
		Do("tap 0 0", "click InteractButton", "click UpgradeButton", "wait 1", "click FinishNowButton", "click BuyButton", "click CloseButton",
			"click ShopButton", "click BuildingCard 0/Background", "click ConfirmBuildButton", "wait 61");
		// The 61-second wait covers the new barrack's construction; NextButton and PrevButton then
		// move between barracks in one window, each with its own capacity.
		Do("tap -3.5 -0.5", "click InteractButton");
		string s = Do("click NextButton", "screen");
		Assert.Contains("Title \"Barrack 2\"", s);
		Assert.Contains("Capacity \"0/10\"", s);
		s = Do("click PrevButton", "screen");
		Assert.Contains("Title \"Barrack 1\"", s);
		Assert.Contains("Capacity \"8/10\"", s);
		NoErrors();
	}

	[Fact]
	public void LabResearchUpgradesAUnitAndFinishesNow()
	{
		Do("tap -3.5 6.5", "click InteractButton", "click LabUnits/UnitIcon 0/Portrait");
		// The research lasts about a minute, so one second later the time reads 5x seconds or, by
		// rounding, 1m 0s.
		string s = Do("click UpgradeButton", "wait 1", "screen");
		Assert.Contains("Gold 400/1000", s);
		Assert.Matches("WaitingTime \"(5\\ds|1m 0s)\"", s);
		// Finishing costs 1 gem (20 to 19) and the info window shows level 2 at once; ReturnButton
		// goes back to the lab's own window.
		s = Do("click FinishNowButton", "click BuyButton", "screen");
		Assert.Contains("Title \"Swordman, level 2\"", s);
		Assert.Contains("Gem 19", s);
		s = Do("click ReturnButton", "screen");
		Assert.Contains("Title \"Lab, level 1\"", s);
		Assert.Contains("Amount \"2\"", s);
		NoErrors();
	}

	[Fact]
	public void MageTowerFillsAndClearsSpellSlotsAndUpgradesASpell()
	{
		Do("tap -0.5 3.5", "click InteractButton");
		Assert.Contains("AvailableSpells \"Spells 1/2\"", Screen());
		// One of the two slots is filled at the start, so the first add fills the other and the
		// second add is refused with the no-slots warning.
		string s = Do("click KnownSpellIcon 1/AddSpellButton", "click KnownSpellIcon 2/AddSpellButton", "screen");
		Assert.Contains("AvailableSpells \"Spells 2/2\"", s);
		Assert.Contains("Message0 \"gui_warning_noavailableslots\"", s);
		s = Do("click SpellSlots/AvailableSpellIcon 0/Available/RemoveSpellButton", "screen");
		Assert.Contains("AvailableSpells \"Spells 1/2\"", s);
		// Splitting on the button tag counts the remove buttons left: one, for the single filled
		// slot.
		Assert.Equal(1, s.Split("[RemoveSpellButton]").Length - 1);
		s = Do("click KnownSpellIcon 2/AddSpellButton", "screen");
		Assert.Contains("AvailableSpells \"Spells 2/2\"", s);
		// The slot order is checked by spell id on Production.mageTower instead of on screen.
		Assert.Equal(new[] { 23, 21 }, Production.mageTower.availableSpells.Take(2));

		s = Do("click KnownSpellIcon 0/SpellInfoButton", "screen");
		Assert.Contains("Title \"Heal, level 1\"", s);
		s = Do("click UpgradeButton", "wait 1", "click FinishNowButton", "click BuyButton", "screen");
		Assert.Contains("Title \"Heal, level 2\"", s);
		Assert.Contains("Gold 400/1000", s);
		Assert.Contains("Title \"Mage tower, level 1\"", Do("click ReturnButton", "screen"));
		NoErrors();
	}

	[Fact]
	public void HeroWalksNearItsCampAndAFallenHerosRespawnIsFinishedWithGems()
	{
		Unit hero = Units("Champion").Single();
		Vector3 before = hero.transform.position;
		Do("wait 10");
		Assert.NotEqual(before, hero.transform.position);
		// The hero must have moved and still be within 3 units of its camp at (-0.5, 6.5).
		Assert.InRange(Vector3.Distance(hero.transform.position, new Vector3(-0.5f, 0, 6.5f)), 0, 3);
		Assert.Contains("Title \"Champion, level 1\"", Do("tap -0.5 6.5", "click InteractButton", "screen"));

		// The hero falls in a lost battle: the battle starts its respawn, and the city opens again.
		ToIsland();
		ToBattle(1);
		Attack();
		WaitForResult(60);
		// After the lost battle a seconds countdown label is shown. The camp's finish price is 1
		// gem; buying it takes gems from 20 to 19, removes the countdown and leaves zero respawn
		// time on the first hero camp.
		Assert.Matches("\n  Label \"\\d+s\"", Do("click ContinueButton", "wait 3", "screen"));
		string s = Do("tap -0.5 6.5", "screen");
		Assert.Contains("BoostLabel \"1\"", s);
		s = Do("click FinishButton", "screen");
		Assert.Contains("Description \"Finish now for 1 gems?\"", s);
		s = Do("click BuyButton", "screen");
		Assert.Contains("Gem 19", s);
		Assert.DoesNotMatch("\n  Label \"\\d+s\"", s);
		Assert.Equal(0, Production.GetHeroRespawnTime(PItem.GetAll<PHeroCamp>()[0]));
		NoErrors();
	}

	[Fact]
	public void BankListsTheGemPacksAndAnUnpaidPurchaseAddsNothing()
	{
		// Without Billing.payNext set, tapping a pack adds nothing: gems stay at 20.
		string s = Do("click GemButton", "screen");
		foreach (string price in new[] { "$0.99", "$4.99", "$9.99", "$19.99", "$49.99" })
			Assert.Contains("Amount \"" + price + "\"", s);
		Assert.Equal(5, Count(s, "[BuyGemsButton]"));
		Assert.Contains("Gem 20", Do("click GemCard 2/BuyGemsButton", "screen"));
		NoErrors();
	}

	[Fact]
	public void APaidPurchaseAddsItsOwnPacksGemsAndBonus()
	{
		Do("click GemButton");
		// Set only once: the second tap on the same pack is expected to leave 1220, so the flag
		// covers just the next purchase.
		Billing.payNext = true;
		string s = Do("click GemCard 2/BuyGemsButton", "screen");
		// Pack 2 adds 1200 gems to the 20 held, and its bonus fills wood to its 1000 limit and
		// brings stone to 700.
		Assert.Contains("Gem 1220", s);
		Assert.Contains("Wood 1000/1000", s);
		Assert.Contains("Stone 700", s);
		Assert.Contains("Gem 1220", Do("click GemCard 2/BuyGemsButton", "screen"));
	}

	[Fact]
	public void TheQueueTrainsOneUnitAfterAnotherOnItsOwn()
	{
		// Both units take their places at once (8 + 2 = 10) but train one after another, about 60
		// seconds each. After 61 seconds one +1 badge remains and swordmen reach 6; after another
		// 61 seconds no badge remains and crossbows reach 4.
		Do("tap -3.5 -0.5", "click InteractButton", "click Units/UnitIcon 0/Portrait", "click Units/UnitIcon 1/Portrait");
		string s = Do("wait 61", "screen");
		Assert.Contains("Capacity \"10/10\"", s);
		Assert.Equal(1, Count(s, "Amount \"+1\""));
		Assert.Equal(6, Count(s, "Swordman level 1"));
		s = Do("wait 61", "screen");
		Assert.DoesNotContain("Amount \"+1\"", s);
		Assert.Equal(4, Count(s, "Crossbow level 1"));
		NoErrors();
	}
}
