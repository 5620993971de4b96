using System;
using UnityEngine;

/// <summary>
/// One gem pack of the bank. Once the store answers a purchase as paid, the pack's gems and its
/// bonus resources go to the player.
/// </summary>
[Serializable]
public class IAPurchase
{
	// The store's product id of the pack.
	public string sku;
	// The price text the store shows, in the player's currency.
	public string price;
	public int rubyCount;
	public BankSticker sticker;
	// Bonus resources in the order of the price arrays (wood, stone, iron, gold, gems).
	[SerializeField]
	private int[] bonus=new int[5];

	public int[] getBonus()
	{
		return bonus;
	}

	public void purchase()
	{
		Billing.Purchase(sku, OnPurchaseAnswer);
	}

	private void OnPurchaseAnswer(bool paid)
	{
		if(!paid) return;
		Production.AddToPlayer(ResourceType.Gem, rubyCount);
		Production.AddToPlayer(bonus);
	}
}
