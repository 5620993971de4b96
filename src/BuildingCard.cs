/*
 * Drives a two-sided building shop card. Set counts the player's buildings of the card's type
 * against the type's limit, fills the labels and price list, greys out the sprites when the limit
 * is reached and resets the card to its front face. On the front, a press calls the stored onPress
 * with the card index; in info mode it plays the flip clip again, and ToggleInfoMode swaps which
 * face's objects are shown. PressInteract and PressInfo do nothing while a clip plays, and
 * enabling the card rewinds the flip clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingCard : GUIItem
{
    [SerializeField] public UI2DSprite icon;
    [SerializeField] public UI2DSprite islandSprite;
    [SerializeField] public UI2DSprite backgroundSprite;
    [SerializeField] public UI2DSprite priceBackgroundSprite;
    [SerializeField] public UI2DSprite timeSprite;

    [SerializeField] protected Sprite backSprite;
    [SerializeField] protected Sprite frontSprite;

    [SerializeField] protected UIButton button;
    [SerializeField] protected UIButton infoButton;

    [SerializeField] protected UILabel nameLabel;
    [SerializeField] protected UILabel infoLabel;
    [SerializeField] protected UILabel limitLabel;
    [SerializeField] protected UILabel requirementLabel;
    [SerializeField] protected UILabel timeLabel;

    [SerializeField] protected UI2DSprite[] priceSprites;
    [SerializeField] protected UILabel[] priceLabels;

    [SerializeField] protected GameObject frontFold;
    [SerializeField] protected GameObject backFold;
    [SerializeField] protected GameObject priceFold;
    [SerializeField] protected GameObject timeFold;

    [SerializeField] protected Color inactiveColor;
    [SerializeField] protected Color descriptionInactiveColor;
    [SerializeField] protected Color descriptionActiveColor;

    [SerializeField] protected UIGrid priceGrid;
    public delegate void EventHandler(int index);
    protected EventHandler onPress;

    public bool available { get; private set; }
    protected bool _infoMode = false;
    /// <summary>
    /// Setting this swaps the background sprite. It shows either the back face with the build time,
    /// or the front face with the price and the info button.
    /// </summary>
    public bool infoMode
    {
        get { return _infoMode; }
        private set
        {
            _infoMode = value;
            backgroundSprite.sprite2D = (_infoMode ? backSprite : frontSprite);
            NGUITools.SetActive(frontFold, !_infoMode);
            NGUITools.SetActive(backFold, _infoMode);
            NGUITools.SetActive(infoButton.gameObject, !_infoMode);
            NGUITools.SetActive(priceFold, !_infoMode);
            NGUITools.SetActive(timeFold, _infoMode);
        }
    }

    void OnEnable()
    {
        StartCoroutine(ResetAnimation());
    }

    /// <summary>
    /// Plays the flip clip backwards from time zero for one frame, so the card is posed at the
    /// clip's start. It then restores forward speed for the next PressInfo and stops.
    /// </summary>
    IEnumerator ResetAnimation()
    {
        string clip = "BuildingCardFlip";
        animation[clip].normalizedTime = 0;
        animation[clip].speed = -1;
        animation.Play(clip);
        yield return null;
        animation[clip].speed = 1;
        animation.Stop();
    }

    public void Set(int index, EventHandler pressFunc, CityBuildingData bd)
    {
        List<PBuilding> playerBuildings = PItem.GetAll<PBuilding>();
        this.index = index;

        nameLabel.text = Localization.Get((ID)bd.ID + "_name");
        infoLabel.text = Localization.Get((ID)bd.ID + "_description");

        // Each label's own text is the format template used below, so the label is localized first
        // to get the template back before string.Format fills it.
        limitLabel.Localize();
        requirementLabel.Localize();
        int count = 0;
        int max = bd.amountAvailable;

        icon.sprite2D = bd.activIcon;

        // Counts owned buildings with this card's ID. With amountAvailable 3 and two owned, count
        // is 2 and the card stays available.
        foreach (PBuilding building in playerBuildings)
        {
            if (building.id == bd.ID)
            {
                count++;
            }
        }
        available = count < max;


        infoLabel.color = (available ? descriptionActiveColor : descriptionInactiveColor);


        // This only holds when amountAvailable is zero or less, because otherwise a count of 0 is
        // below the limit. In that case the requirement text with firstAvailableAt replaces the
        // limit count.
        bool showRequirement = !available && count == 0;


        // Only the first buildingTime entry, multiplied by 60, is handed to the label builder; the
        // price below likewise uses only the first entry.
        timeLabel.text = GUIManager.BuildRequiredTimeLabel(bd.buildingTime[0] * 60);


        if (showRequirement)
        {
            NGUITools.SetActive(requirementLabel.gameObject, true);
            NGUITools.SetActive(limitLabel.gameObject, false);
            requirementLabel.text = string.Format(requirementLabel.text, bd.firstAvailableAt);
        }
        else
        {
            NGUITools.SetActive(requirementLabel.gameObject, false);
            NGUITools.SetActive(limitLabel.gameObject, true);
            limitLabel.text = string.Format(limitLabel.text, count, bd.amountAvailable);
        }
        GUIManager.ToggleSpriteState(icon, available, inactiveColor);
        GUIManager.ToggleSpriteState(islandSprite, available, inactiveColor);
        GUIManager.ToggleSpriteState(priceBackgroundSprite, available, inactiveColor);
        GUIManager.ToggleSpriteState(backgroundSprite, available, inactiveColor);
        GUIManager.ToggleSpriteState(timeSprite, available, inactiveColor);
        // Assumes priceSprites holds at least two entries.
        GUIManager.ToggleSpriteState(priceSprites[0], available, inactiveColor);
        GUIManager.ToggleSpriteState(priceSprites[1], available, inactiveColor);

        onPress = pressFunc;
        // Must come before the next line: the infoMode setter puts frontSprite on the background,
        // which the button then takes as its normal sprite.
        infoMode = false;

        button.normalSprite2D = backgroundSprite.sprite2D;

        GUIManager.BuildResourceList(Production.ResourceDictionaryToArray(bd.price[0]), priceSprites, priceLabels, priceGrid);
    }

    public void PressInteract()
    {
        if (animation.isPlaying)
            return;

        // In info mode any press flips the card back instead of calling onPress. On the front,
        // unavailable cards ignore presses.
        if (_infoMode)
            PressInfo();
        else if (onPress != null && available)
            onPress(index);
    }

    public void PressInfo()
    {
        if (animation.isPlaying)
            return;

        animation.Play();
    }

    public void ToggleInfoMode()
    {
        infoMode = !infoMode;
    }
}
