/*
 * Shows one level's island on a map in one of five states. SetIsland toggles visibility,
 * transparency, the button and collider, the lights and the label. Active islands show a time
 * value, locked ones show a price, and an optional resource sprite replaces the price icon. A
 * press passes levelIndex to GUIManager.
 */
using UnityEngine;

public class IslandIcon : MonoBehaviour
{
    public int levelIndex;

    public GameObject lightActive;
    public GameObject lightLocked;

    public UILabel label;
    public UI2DSprite priceIcon;

    private UI2DSprite sprite;
    private Collider2D collider;
    private UIButton button;


    public void Awake()
    {
        sprite = GetComponent<UI2DSprite>();
        button = GetComponent<UIButton>();
        collider = GetComponent<Collider2D>();
    }

    public enum IconState
    {
        project, locked, active, complete, hidden
    }

    public void SetIsland(IconState state, int priceDelay = 0, Sprite resSprite = null)
    {
        gameObject.SetActive(state != IconState.hidden);

        // Project islands are half transparent. Only active and locked islands are clickable and
        // labelled.
        sprite.alpha = (state == IconState.project) ? 0.5f : 1;
        button.enabled = state == IconState.active || state == IconState.locked;
        collider.enabled = state == IconState.active || state == IconState.locked;


        label.enabled = state == IconState.active || state == IconState.locked;
        priceIcon.enabled = state == IconState.locked;
        lightActive.SetActive(state == IconState.active);
        lightLocked.SetActive(state == IconState.locked);

        if (state == IconState.active)
        {
            // For active islands, priceDelay is split into hours, minutes and seconds, and a
            // negative value hides the label. For example, 3725 gives 1 and 2 under the
            // hour-minute format, and 125 gives 2 and 5 under the minute-second format.
            if (priceDelay < 0)
            {
                label.enabled = false;
            }
            else if (priceDelay >= 3600)
            {
                label.text = string.Format(Localization.Get("timeformat_hm"), (priceDelay / 3600).ToString(), ((priceDelay % 3600) / 60).ToString());
            }
            else
            {
                label.text = string.Format(Localization.Get("timeformat_ms"), (priceDelay / 60).ToString(), (priceDelay % 60).ToString());
            }
        }
        else if (state == IconState.locked)
        {
            // For locked islands, the same argument is printed as a plain number.
            label.text = priceDelay.ToString();
        }
        if (resSprite != null)
        {
            // The new sprite resets the anchors, so the previous height is reapplied to both
            // sides, leaving a square icon.
            int originalSize = priceIcon.height;
            priceIcon.sprite2D = resSprite;
            priceIcon.ResetAndUpdateAnchors();
            priceIcon.height = originalSize;
            priceIcon.width = originalSize;
        }
    }

    public void ButtonPress()
    {
        GUIManager.instance.EpisodeButton(levelIndex);
    }
}
