/*
 * Configures one spell slot. Set stores the slot index, icon and cancel callback and toggles the
 * available, unavailable and empty folds. CancelButton hands the stored index back to that
 * callback.
 */
using UnityEngine;

public class AvailableSpellIcon : SpellIcon
{
    [SerializeField] private GameObject emptyFold;
    public UILabel requirementLabel;
    private int id;

    public void Set(int index, bool available, Sprite icon = null, EventHandler cancelFunc = null, int id = 0)
    {
        this.index = index;
        this.id = id;
        this.available = available;

        this.icon.sprite2D = icon;
        this.onSpellButton = cancelFunc;

        bool isEmpty = (icon == null);

        // The available fold needs both an available slot and a non-null icon. An available slot
        // without an icon shows only the empty fold.
        NGUITools.SetActive(this.availableFold, available && !isEmpty);
        NGUITools.SetActive(this.unavailableFold, !available);
        NGUITools.SetActive(this.emptyFold, available);
    }

    public void CancelButton()
    {
        if (this.onSpellButton != null)
        {
            // Passes the slot index, not the stored id, to the callback.
            this.onSpellButton(this.index);
        }
        return;
    }

    public void PlayAppearAnimation()
    {
        animation.Play();
    }
}
