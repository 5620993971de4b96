using Xunit;

/// <summary>Rules of the economy (Production) as the city's windows call them: the single builder, payment in gems,
/// storage limits on mines, research.</summary>
public class ProductionTests : HostTest
{
	[Fact]
	public void AnUpgradeWhileTheBuilderIsBusyBuysTheMissingGoldAndTheWaitWithGemsOnlyWhenTheGemsSuffice()
	{
		Do("tap 0 0", "click InteractButton", "click UpgradeButton", "click CloseButton");
		Assert.Contains("Gold 200/1000", Screen());
		// The barrack (300 gold) waits for the castle's builder: 100 gold is 10 gems, under 2 minutes is 2.
		Production.AddToPlayer(ResourceType.Gem, -10);
		string s = Do("tap -7.5 -0.5", "click InfoButton", "click UpgradeButton", "screen");
		Assert.Contains("Description \"Buy the missing resources and finish the work in progress for 12 gems?\"", s);
		s = Do("click BuyButton", "screen");
		Assert.Contains("Title \"gui_banktransition_title\"", s);
		Assert.Contains("Gold 200/1000", s);
		Assert.Contains("Gem 10", s);
		Assert.Contains("Castle level 1 at (0, 0) upgrading", s);

		Production.AddToPlayer(ResourceType.Gem, 10);
		s = Do("click CloseButton", "tap -7.5 -0.5", "click InfoButton", "click UpgradeButton", "click BuyButton", "screen");
		Assert.Contains("Gold 0/1000", s);
		Assert.Contains("Gem 8", s);
		Assert.Contains("Castle level 2 at (0, 0)\n", s);
		Assert.Contains("Barrack level 1 at (-7.5, -0.5) upgrading", s);
		NoErrors();
	}

	[Fact]
	public void AMineGivesOnlyWhatTheStorageHoldsAndKeepsTheRest()
	{
		Production.AddToPlayer(ResourceType.Gold, 495);
		Assert.Contains("Gold 1000/1000", Do("wait 61", "tap -0.5 -7.5", "screen"));
		Assert.Equal(5, PItem.GetAll<PMine>()[0].resourceAmount);
		NoErrors();
	}

	[Fact]
	public void ResearchFinishedInTimeRaisesTheUnitsLevelAndItsTrainingPrice()
	{
		Do("tap -7.5 6.5", "click InteractButton", "click LabUnits/UnitIcon 0/Portrait", "click UpgradeButton", "wait 61");
		Assert.Equal(2, PPlayer.getLevel((int)ID.Swordman_Hire));
		Assert.Equal(1, PPlayer.getLevel((int)ID.Crossbow_Hire));
		string s = Do("click CloseButton", "tap -7.5 -0.5", "click InteractButton", "click Units/UnitIcon 0/Portrait", "screen");
		Assert.Contains("Gold 385/1000", s);
		Assert.Contains("Amount \"+1\"", s);
		NoErrors();
	}
}
