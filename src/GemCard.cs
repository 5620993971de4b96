/*
 * Fills a bank offer card with price, amount, bonus resources and a sticker, and forwards presses
 * to a callback set per card.
 */
using UnityEngine;

public class GemCard : GUIItem
{
    public delegate void EventHandler(int index);
    public EventHandler onPress;

    [SerializeField] private UILabel priceLabel;
    [SerializeField] private UILabel amountLabel;
    [SerializeField] private UILabel bonusLabel;

    [SerializeField] private UI2DSprite[] bonusIcons;
    [SerializeField] private UILabel[] bonusLabels;

    [SerializeField] private UI2DSprite sticker;
    [SerializeField] private UI2DSprite icon;

    [SerializeField] private Sprite[] stickers;

    [SerializeField] private UIGrid bonusGrid;


    public void Set(int index, EventHandler onPressFunc, string price, int[] bonusResources = null, int amount = 1, BankSticker sticker = BankSticker.None)
    {
        this.index = index;
        onPress = onPressFunc;

        // priceLabel shows the amount and amountLabel shows the price string.
        priceLabel.text = "   " + amount + " {re}";
        amountLabel.text = price;

        // The bonus caption and regridding only happen when the resource list builder returns
        // true.
        if (GUIManager.BuildResourceList(bonusResources, bonusIcons, bonusLabels, bonusGrid))
        {
            NGUITools.SetActive(bonusLabel.cachedGameObject, true);
            bonusGrid.Reposition();
        }
        else
        {
            NGUITools.SetActive(bonusLabel.cachedGameObject, false);
        }

        // Out-of-range sticker values are clamped to the array. With three stickers, a value of 5
        // uses index 2.
        this.sticker.sprite2D = stickers[Mathf.Clamp((int)sticker, 0, stickers.Length - 1)];
    }

    public void Press(int index)
    {
        // Press passes the index it is given, not the stored one.
        if (onPress != null)
        {
            onPress(index);
        }
    }
}
