/// <summary>
/// Fixed prices of the game.
/// </summary>
public static class GamePricing
{
	// Gold to open a random map.
	public static int randomUnlockPrice = 100;
}
