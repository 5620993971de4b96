/*
 * Shows a unit portrait with an amount label and an optional info button, routing clicks to
 * callbacks that receive the stored unit data. Inactive icons are tinted with inactiveColor.
 * Unless alwaysClickable is set, an inactive icon's unit button only shows an unavailable warning.
 * Pump plays a short press scale as feedback.
 */
using System.Collections;
using UnityEngine;

public class UnitIcon : GUIItem
{
    private const string format = "{0}";
    public delegate void EventHandler(CityMeleeData cityMeleeData);

    [SerializeField] protected UILabel amountLabel;
    [SerializeField] public UI2DSprite portraitSprite;
    [SerializeField] protected UIButtonScale uiScale;
    [SerializeField] protected UIButton infoButton;
    [SerializeField] protected Color inactiveColor;
    [SerializeField] protected UIButton unitButton;

    [SerializeField] protected UI2DSprite frameSprite;

    [SerializeField] public UI2DSprite backgroundSprite;

    [HideInInspector] public CityMeleeData ut;
    public EventHandler onUnitButtonPress, infoButtonFunc;

    public void SetUnitIcon(int index, int amount, Sprite portraitSprite, CityMeleeData ut = null, EventHandler onUnitButtonPress = null, EventHandler infoButtonFunc = null, bool showInfoButton = false, bool active = true, string format = null, bool alwaysClickable = false)
    {
        this.index = index;

        this.portraitSprite.sprite2D = portraitSprite;

        // Width is fixed and height follows the sprite rectangle. A 50 by 100 rect at width 40
        // gives height 80.
        float heightPerWidth = portraitSprite.rect.height / portraitSprite.rect.width;

        this.portraitSprite.height = (int)(this.portraitSprite.width * heightPerWidth);

        this.ut = ut;
        // InactivePress replaces the given callback, so inactive icons never call it unless
        // alwaysClickable is set.
        this.onUnitButtonPress = (active || alwaysClickable) ? onUnitButtonPress : InactivePress;
        this.infoButtonFunc = infoButtonFunc;

        NGUITools.SetActive(amountLabel.gameObject, active);

        if (active)
        {
            // The default format hides zero and negative amounts; a custom format hides only zero.
            if (string.IsNullOrEmpty(format))
            {
                amountLabel.enabled = amount > 0;
                amountLabel.text = string.Format(UnitIcon.format, amount);
            }
            else
            {
                amountLabel.enabled = amount != 0;
                amountLabel.text = string.Format(format, amount);
            }
        }
        // The info button is optional on the prefab.
        if (infoButton)
            infoButton.gameObject.SetActive(showInfoButton);

        GUIManager.ToggleSpriteState(this.portraitSprite, active, inactiveColor);
        GUIManager.ToggleSpriteState(backgroundSprite, active, inactiveColor);
    }

    public void Pump()
    {
        // Unity cannot start a coroutine on an inactive object, so hidden icons skip the effect.
        if (gameObject.activeInHierarchy)
            StartCoroutine(PumpRoutine());
    }

    /// <summary>
    /// Presses and releases the scale tween 0.1 seconds apart.
    /// </summary>
    private IEnumerator PumpRoutine()
    {
        uiScale.OnPress(true);
        yield return new WaitForSeconds(0.1f);
        uiScale.OnPress(false);
    }

    public void Info()
    {
        if (infoButtonFunc != null)
        {
            infoButtonFunc(ut);
        }
    }

    public void UnitButtonPress()
    {
        if (onUnitButtonPress != null)
        {
            onUnitButtonPress(ut);
        }
    }

    /// <summary>
    /// Static so it matches EventHandler without needing an instance.
    /// </summary>
    private static void InactivePress(CityMeleeData cityMeleeData)
    {
        TextGUI.instance.ShowMessage("gui_warning_unavailable", TextGUI.Colors.Red, null);
    }
}
