/*
 * Shows a stat with two bars on a shared maximum, one for the current value and one for the next,
 * plus a text for the increase. Both bars start empty each time the object is enabled.
 */
using UnityEngine;

public class StatProgress : GUIItem
{
    [SerializeField] private ResourceBar currentResourceBar;
    [SerializeField] private ResourceBar nextResourceBar;

    [SerializeField] private UI2DSprite icon;

    [SerializeField] private UILabel title;
    [SerializeField] private UILabel amount;

    private void OnEnable()
    {
        currentResourceBar.Reset(0);
        nextResourceBar.Reset(0);
    }

    public void Set(Sprite iconSprite, string title, int current, int next, int max)
    {
        float originalPercentage = 0;
        
        // The bar's fill fraction is carried over into the new maximum before NewValue gets the
        // target. A fraction of 0.5 with max 30 sets 15 first.
        originalPercentage = currentResourceBar.progress.value;
        currentResourceBar.SetLimit(max);
        currentResourceBar.InstantSet(Mathf.CeilToInt(originalPercentage*max));
        currentResourceBar.NewValue(current);

        originalPercentage = nextResourceBar.progress.value;
        nextResourceBar.SetLimit(max);
        nextResourceBar.InstantSet(Mathf.CeilToInt(originalPercentage * max));
        nextResourceBar.NewValue(next);

        icon.sprite2D = iconSprite;

        this.title.localize.key = title;
        this.title.Localize();

        // Equal values show one number. Otherwise the difference is appended in NGUI color markup,
        // so 10 and 13 give 10 + 3.
        amount.text = (next == current) ? current.ToString() : string.Format("{0} [5EC5EA]+ {1}[-]", current.ToString(), (next - current).ToString());

    }
}
