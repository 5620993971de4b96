/*
 * Shows a spell the player knows, with an info button and an add button that both report the spell
 * id through their callbacks. The frame and the add button are enabled only when the spell is
 * available, and an active marker shows when it is active.
 */
using UnityEngine;

public class KnownSpellIcon : SpellIcon
{
    public SpellIcon.EventHandler onAddSpellButton;
    [SerializeField] private UIButton addSpellButton;
    [SerializeField] private UI2DSprite frameSprite;
    public UI2DSprite activeSprite;

    private int id;

    public void Set(int index, bool available, Sprite icon, SpellIcon.EventHandler infoButtonFunc = null, SpellIcon.EventHandler addSpellButtonFunc = null, bool active = false, int id = 0)
    {
        this.index = index;
        this.id = id;

        this.available = available;
        this.icon.sprite2D = icon;
        this.onSpellButton = infoButtonFunc;
        this.onAddSpellButton = addSpellButtonFunc;

        this.addSpellButton.isEnabled = available;
        frameSprite.enabled = available;
        // Available icons are drawn at 72, inside the frame; unavailable ones at 84.
        this.icon.height = available ? 72 : 84;

        activeSprite.enabled = active;

        NGUITools.SetActive(this.availableFold, available);
        NGUITools.SetActive(this.unavailableFold, !available);
    }


    public void InfoButton()
    {
        // Both buttons pass the stored id, whereas AvailableSpellIcon passes the index.
        if (this.onSpellButton != null)
            this.onSpellButton(this.id);
    }

    public void AddSpellButton()
    {
        if (this.onAddSpellButton != null)
            this.onAddSpellButton(this.id);
    }
}
