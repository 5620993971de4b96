using Xunit;

/// <summary>Rules of the economy (Production) as the city's windows call them: one worker per builder and lab,
/// a shortage of resources and time bought with gems, research raising a unit's level.</summary>
public class ProductionTests : HostTest
{
	[Fact]
	public void ResearchWaitsForTheLabsWorkAndRaisesTheUnitsLevelAndItsTrainingPrice()
	{
		// One research at a time: the crossbow's waits for the swordman's, bought out for a gem.
		string s = Do("tap -3.5 6.5", "click InteractButton", "click LabUnits/UnitIcon 0/Portrait", "click UpgradeButton",
			"click ReturnButton", "click LabUnits/UnitIcon 1/Portrait", "click UpgradeButton", "screen");
		Assert.Contains("Description \"Finish the work in progress now for 1 gems?\"", s);
		s = Do("click BuyButton", "screen");
		Assert.Contains("Gold 300/1000", s);
		Assert.Contains("Gem 19", s);
		Assert.Equal(2, PPlayer.getLevel((int)ID.Swordman_Hire));
		Assert.Equal(1, PPlayer.getLevel((int)ID.Crossbow_Hire));
		Assert.Contains("Title \"Crossbow, level 2\"", Do("wait 61", "screen"));
		// Training follows the level: a level 2 swordman costs 15 gold, not 10.
		s = Do("click CloseButton", "tap -3.5 -0.5", "click InteractButton", "click Units/UnitIcon 0/Portrait", "screen");
		Assert.Contains("Gold 285/1000", s);
		Assert.Contains("Amount \"+1\"", s);
		NoErrors();
	}
}
