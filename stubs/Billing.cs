// Stand-in for the app store's billing service: it answers every purchase unpaid; only a test can make it answer paid.
using System;

public static class Billing
{
	// Set by a test only: the next purchase is answered paid (once).
	public static bool payNext;

	// Asks the store for the product; the answer (paid or not) comes back through onAnswer.
	public static void Purchase(string sku, Action<bool> onAnswer)
	{
		bool paid = payNext;
		payNext = false;
		onAnswer(paid);
	}
}
