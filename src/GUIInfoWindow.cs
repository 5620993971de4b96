/*
 * Shows an info panel for a city unit, hero, spell, building or castle, and runs the pay flows for
 * starting an upgrade or finishing a running timer. The Show overloads set the shown unit and its
 * data, pick a mode, re-register the Production event handlers and set up the scroll menu.
 * RefreshLabels then fills the stats, title and icons from that data and picks one of the bottom
 * panel states. Upgrade and SetToBuildingUpgrade start a loop in which RefreshPayWindow, hooked to
 * Production.onTick, calls Pay again on every tick until a confirm, cancel, complete-previous or
 * failed Pay sets the static refreshPayWindowDone flag and unhooks it. The finish-now flow works
 * the same way through RefreshPayTimeWindow, and every path reads the shared mode field.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIInfoWindow : Window
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; several methods below read instance.toggle rather
    /// than this window's own field.
    /// </summary>
    public static GUIInfoWindow instance;

    /// <summary>
    /// The numeric value of each mode is also an index into icons in RefreshLabels, where Castle is
    /// clamped to the last element of that array.
    /// </summary>
    public enum GUIInfoWindowMode
    {
        Unit,
        Hero,
        Spell,
        Building,
        Castle
    }

    /// <summary>
    /// Chosen by SetUnit, forced by a Show caller, or set directly by SetToBuildingUpgrade and
    /// SetToCompleteBuildingUpgrade; it decides which stats are listed, which Production timer is
    /// read and which completion call is made.
    /// </summary>
    private GUIInfoWindowMode mode;

    #region Fields
    [SerializeField]
    TweenScale iconScaleTweener; 
    [SerializeField]
    GameObject iconNode;
    [SerializeField]
    GameObject islandIcon;
    [SerializeField]
    GameObject[] iconRoots;
    [SerializeField]
    UI2DSprite[] icons;
    [SerializeField]
    GUIItemList statsList;
    [SerializeField]
    GUIItemList descriptionList;
    [SerializeField]
    Sprite[] statsIcons;
    [SerializeField]
    UILabel descriptionLabel;
    [SerializeField]
    UILabel iconInfoLabel;
    [SerializeField]
    UIToggle descriptionToggle;
    [SerializeField]
    GameObject advancedButton;
    [SerializeField]
    GameObject descriptionFold;

    /// <summary>
    /// Captured once in Awake, so castle mode can move the icon 35 units up and every other mode
    /// can put it back in the same place.
    /// </summary>
    Vector3 originalIconPosition;

    [SerializeField]
    private TweenAlpha upgradeFoldAlphaTweener;
    [SerializeField]
    private TweenAlpha currentUpgradeFoldAlphaTweener;
    [SerializeField]
    TweenAlpha bottomPanelAlphaTweener;
    [SerializeField]
    TweenAlpha hintAlphaTweener;
    [SerializeField]
    TweenPosition upgradeFoldPositionTweener;
    [SerializeField]
    UI2DSprite[] upgradePriceIcons;
    [SerializeField]
    UILabel[] upgradePriceLabels;
    [SerializeField]
    UIGrid upgradePriceGrid;
    [SerializeField]
    UI2DSprite upgradeTimeIcon;
    [SerializeField]
    UILabel upgradeTimeLabel;
    [SerializeField]
    UILabel waitingTimeLabel;
    [SerializeField]
    UILabel completeUpgradeButtonLabel;
    [SerializeField]
    UILabel hintLabel;
    [SerializeField]
    UI2DSprite bottomPanelBackground;
    [SerializeField]
    UI2DSprite upgradeButtonBackground;

    [SerializeField]
    GUIItemList nextBuildingsIcons;
    [SerializeField]
    GameObject castleFold;
    [SerializeField]
    GameObject castleMaxedOutFold;
    [SerializeField]
    GameObject castlePreviewFold;

    /// <summary>
    /// The placed instance being shown; it is null when the window is opened from data alone, and
    /// RefreshLabels then takes the level from PPlayer instead.
    /// </summary>
    PUnit unit;
    CityUnitData cityUnitData;

    /// <summary>
    /// Called once by Return and then cleared; whether it is set is also passed to the scroll menu
    /// when the window is shown.
    /// </summary>
    public EventHandler returnFunc;

    /// <summary>
    /// Localization keys, not display text: RefreshLabels starts them from the ID name and the
    /// mode-specific methods add suffixes to them.
    /// </summary>
    string name;
    string description;
    bool maxedOut;
    /// <summary>
    /// A zero-based index into the per-level data arrays.
    /// </summary>
    int level;
    int lastLevel;
    /// <summary>
    /// Equals level when maxedOut is set, so lookups at nextLevel never go past lastLevel.
    /// </summary>
    int nextLevel;

    /// <summary>
    /// The resource cost of nextLevel as worked out by the last RefreshLabels; RefreshPayWindow
    /// pays it when no custom price is set.
    /// </summary>
    int[] pendingPrice;

    /// <summary>
    /// The custom fields are filled by SetToBuildingUpgrade for an upgrade started from outside the
    /// window, and UnsetBuildingUpgrade clears all four.
    /// </summary>
    PUnit customUnit;
    EnumDictionary customPrice;
    EventHandler customConfirmFunc;
    EventHandler customCancelFunc;
    #endregion

    #region MonoBehaviour
    void Awake()
    {
        instance = this;

        originalIconPosition = iconNode.transform.localPosition;

        // Asks for eight entries up front; RefreshCastleLabels later shrinks the list to zero and
        // grows it one entry at a time.
        nextBuildingsIcons.RefreshList(8);
    }

    void OnDestroy()
    {
        instance = null;
    }
    #endregion

    #region Subscribing
    /// <summary>
    /// The two CompleteRefresh overloads are matched by delegate type: the unit event passes an int
    /// ID and the building event passes a PBuilding.
    /// </summary>
    void Subscribe()
    {
        Production.onTick += RefreshWaitingTimeLabel;
        Production.onUnitUpgradeDone += CompleteRefresh;
        Production.onBuildingUpgradeDone += CompleteRefresh;
    }

    void Unsubscribe()
    {
        Production.onTick -= RefreshWaitingTimeLabel;
        Production.onUnitUpgradeDone -= CompleteRefresh;
        Production.onBuildingUpgradeDone -= CompleteRefresh;
    }
    #endregion

    #region Initialization
    void SetUnit()
    {
        // The hero ID check comes before the type checks, so it wins even if a hero's data also
        // matches one of them. Castle is never chosen here, and if nothing matches the mode from
        // the last call is kept.
        if (cityUnitData.ID == (int)ID.Champion || cityUnitData.ID == (int)ID.Enchantress)
        {
            mode = GUIInfoWindowMode.Hero;
        }
        else if (cityUnitData as CityMeleeData)
        {
            mode = GUIInfoWindowMode.Unit;
        }
        else if (cityUnitData as CitySpellData)
        {
            mode = GUIInfoWindowMode.Spell;
        }
        else if (cityUnitData as CityBuildingData)
        {
            mode = GUIInfoWindowMode.Building;
        }
    }

    public void Show(int id)
    {
        // Takes the first data item whose ID matches.
        Show(Item.GetAll<CityUnitData>().Find(delegate(CityUnitData d)
        {
            return d.ID == id;
        }));
    }

    public void Show(CityUnitData unit)
    {
        // Clearing unit makes RefreshLabels read the player's stored level rather than an instance
        // level.
        this.unit = null;
        this.cityUnitData = unit;

        SetUnit();
        Show();
    }

    /// <summary>
    /// forceMode lets a caller choose the mode itself, which is the only way to reach Castle here;
    /// otherwise the mode argument is ignored and SetUnit decides.
    /// </summary>
    public void Show(PUnit unit, bool forceMode = false, GUIInfoWindowMode mode = GUIInfoWindowMode.Unit)
    {
        this.unit = unit;
        this.cityUnitData = unit.data as CityUnitData;
        if (forceMode)
            this.mode = mode;
        else
            SetUnit();

        Show();
    }

    public override void Show()
    {
        // Removing a handler that is not registered does nothing, so unsubscribing first keeps
        // repeated Show calls from adding each handler twice.
        Unsubscribe();
        Subscribe();

        // The first flag is true with prev/next handlers for units and spells, true for heroes
        // only when more than one hero camp exists, and false with null handlers for buildings and
        // the castle.
        if (mode == GUIInfoWindowMode.Unit)
            GUIManager.scrollMenu.Show(true, true, returnFunc != null, true, ShowPrevUnit, ShowNextUnit, Hide, Return);
        else if (mode == GUIInfoWindowMode.Hero)
            GUIManager.scrollMenu.Show(PItem.GetAll<PHeroCamp>().Count > 1, true, returnFunc != null, true, ShowPrevHero, ShowNextHero, Hide, Return);
        else if (mode == GUIInfoWindowMode.Spell)
            GUIManager.scrollMenu.Show(true, true, returnFunc != null, true, ShowPrevSpell, ShowNextSpell, Hide, Return);
        else
            GUIManager.scrollMenu.Show(false, true, returnFunc != null, true, null, null, Hide, Return);

        // Rewinds the icon scale tween so it plays again from the start on every Show.
        iconScaleTweener.ResetToBeginning();
        iconScaleTweener.PlayForward();

        base.Show();
    }

    public void Return()
    {
        Unsubscribe();

        if (returnFunc != null)
        {
            // The callback is cleared right after it is called, so a second Return does not call
            // it again.
            returnFunc();
            returnFunc = null;
        }
        returnFunc = null;

        // Return only resets the bottom panel and leaves the window itself open; Hide is the path
        // that also closes it.
        ResetBottomPanel();
    }

    public override void Hide()
    {
        Unsubscribe();

        // Sets the description toggle back to true so the window opens in that state the next
        // time.
        descriptionToggle.value = true;
        returnFunc = null;

        ResetBottomPanel();

        base.Hide();
    }

    public override void RefreshLabels()
    {
        // Does nothing while the window's toggle is off, so event callbacks that reach here while
        // it is hidden change nothing.
        if (!toggle.value)
            return;

        // Both keys start as the ID's enum name; UnitInfo and SpellInfo replace them, while
        // HeroInfo and BuildingInfo build on this name.
        name = ((ID)cityUnitData.ID).ToString();
        description = ((ID)cityUnitData.ID).ToString();
        // The instance level is used as it is, while the player-stored level is shifted down by
        // one to a zero-based index.
        level = unit != null 
            ? unit.level
            : PPlayer.getLevel(cityUnitData.ID) - 1;
        // With maxLevel 5, lastLevel is 4; a level of 4 gives maxedOut with nextLevel 4, and a
        // level of 2 gives nextLevel 3.
        lastLevel = cityUnitData.maxLevel - 1;
        if (mode == GUIInfoWindowMode.Building || mode == GUIInfoWindowMode.Castle)
            level--;
        maxedOut = lastLevel == level;
        nextLevel = maxedOut ? level : level + 1;

        // Only used to pick the icon sprite; it is null for data whose payload is not MeleeData.
        MeleeData meleeData = cityUnitData.data as MeleeData;

        switch (mode)
        {
            case GUIInfoWindowMode.Unit:
                UnitInfo();
                break;
            case GUIInfoWindowMode.Spell:
                SpellInfo();
                break;
            case GUIInfoWindowMode.Hero:
                HeroInfo();
                break;
            case GUIInfoWindowMode.Building:
            case GUIInfoWindowMode.Castle:
                BuildingInfo();
                break;
            default:
                statsList.RefreshList(0);
                break;
        }

        descriptionLabel.localize.key = description;
        descriptionLabel.Localize();

        GUIManager.scrollMenu.titleLabel.localize.key = "gui_unitinfo_title";
        GUIManager.scrollMenu.titleLabel.Localize();
        // The castle title is the localized name alone; other modes put the name and level + 1
        // into the title template, so index 2 shows as level 3.
        if (mode == GUIInfoWindowMode.Castle)
            GUIManager.scrollMenu.titleLabel.text = Localization.Get(name);
        else
            GUIManager.scrollMenu.titleLabel.text = 
                string.Format(GUIManager.scrollMenu.titleLabel.text, Localization.Get(name), level + 1);

        NGUITools.SetActive(advancedButton, 
            mode == GUIInfoWindowMode.Unit
            || mode == GUIInfoWindowMode.Spell
            || mode == GUIInfoWindowMode.Hero);

        NGUITools.SetActive(iconInfoLabel.transform.parent.gameObject,
            mode == GUIInfoWindowMode.Unit
            || mode == GUIInfoWindowMode.Spell);

        NGUITools.SetActive(iconRoots[0], mode == GUIInfoWindowMode.Unit);
        NGUITools.SetActive(iconRoots[1], mode == GUIInfoWindowMode.Hero);
        NGUITools.SetActive(iconRoots[2], mode == GUIInfoWindowMode.Spell);
        NGUITools.SetActive(iconRoots[3], mode == GUIInfoWindowMode.Building || mode == GUIInfoWindowMode.Castle);

        NGUITools.SetActive(islandIcon, mode == GUIInfoWindowMode.Building);
        
        NGUITools.SetActive(castleFold, mode == GUIInfoWindowMode.Castle);
        NGUITools.SetActive(descriptionFold, mode != GUIInfoWindowMode.Castle);
        NGUITools.SetActive(castleMaxedOutFold, mode == GUIInfoWindowMode.Castle && maxedOut);
        NGUITools.SetActive(castlePreviewFold, mode == GUIInfoWindowMode.Castle && !maxedOut);
        iconNode.transform.localPosition = 
            (mode != GUIInfoWindowMode.Castle) ? 
            originalIconPosition  
            : originalIconPosition + Vector3.up * 35;

        // Castle's mode value is clamped to the last icon, and Building and Castle both end up on
        // icons[3], which the next block resizes.
        icons[Mathf.Min((int)mode, icons.Length - 1)].sprite2D = 
            meleeData
                ? meleeData.mainImage
                : cityUnitData.activIcon;

        if (mode == GUIInfoWindowMode.Building || mode == GUIInfoWindowMode.Castle)
        {
            // Sets the icon height so its shape matches the sprite's bounds; extents are half
            // sizes, so the ratio is the same as for full sizes. Extents of 2 by 1 with a width of
            // 200 give a height of 100.
            var buildingIcon = icons[3];
            var halfHeightToWidth = buildingIcon.sprite2D.bounds.extents.y / buildingIcon.sprite2D.bounds.extents.x;
            buildingIcon.height = (int)(buildingIcon.width * halfHeightToWidth);
        }

        if (mode == GUIInfoWindowMode.Castle)
            RefreshCastleLabels();

        // These defaults stand for Hero mode, which has no branch below: it stays blocked with no
        // hint, so the bottom panel is hidden.
        bool isBusy = false;
        bool showBlockedState = true;
        bool requiermentCompleted = false;
        string hintMessage = string.Empty;
        if (mode == GUIInfoWindowMode.Unit)
        {
            CityMeleeData meleeCityData = cityUnitData as CityMeleeData;
            // Busy means the lab exists, is working, and its queued upgrade is this same unit.
            isBusy = Production.lab != null
                && Production.labIsBusy
                && cityUnitData.ID == (int)Production.lab.queuedUpgrade.Key;
            var progressMet = Player.checkProgress(meleeCityData.appear);
            // For example, with levelReq[3] = 4 and a level 2 lab, the requirement fails and the
            // hint shows 4 as the lab level needed.
            requiermentCompleted = progressMet
                && Production.lab != null
                && meleeCityData.levelReq[nextLevel] <= Production.lab.level;

            // showBlockedState means a hint or nothing is shown. The else branch further down is
            // what shows the price or current upgrade.
            showBlockedState = maxedOut || !progressMet || !requiermentCompleted;
            if (!requiermentCompleted && progressMet && !maxedOut)
                hintMessage = string.Format(Localization.Get("gui_info_hint_labreq"), 
                    meleeCityData.levelReq[nextLevel]);
        }
        else if (mode == GUIInfoWindowMode.Building || mode == GUIInfoWindowMode.Castle)
        {
            // unit is null when the window was opened from data, so these Production calls then
            // receive a null building.
            var building = unit as PBuilding;
            isBusy = Production.BuildingIsCurrentlyUpgrading(building);
            requiermentCompleted = Production.BuildingUpgradeIsAvailable(building);
            showBlockedState = maxedOut || !requiermentCompleted;
            // The hint gives the castle level needed for nextLevel, and it is skipped while an
            // upgrade is already running.
            if (!requiermentCompleted && !isBusy && !maxedOut)
                hintMessage = string.Format(Localization.Get("gui_info_hint_castlereq"), 
                    (cityUnitData as CityBuildingData).levelReq[nextLevel]);
        }
        else if (mode == GUIInfoWindowMode.Spell)
        {
            CitySpellData spellData = cityUnitData as CitySpellData;
            var progressMet = Player.SpellIsAvailable(spellData);
            requiermentCompleted = progressMet
                && Production.mageTower != null
                && spellData.levelReq[nextLevel] <= Production.mageTower.level;

            isBusy = Production.mageTower != null
                && Production.mageTowerIsBusy
                && cityUnitData.ID == (int)Production.mageTower.queuedUpgrade.Key;

            showBlockedState = maxedOut || !requiermentCompleted;
            if (!requiermentCompleted && !isBusy && !maxedOut)
                hintMessage = string.Format(Localization.Get("gui_info_hint_magetowerreq"), 
                    spellData.levelReq[progressMet ? nextLevel : 0]);
        }
        else if (mode == GUIInfoWindowMode.Hero)
        {
        }

        int priceLevel = nextLevel;

        // Because nextLevel is clamped, a maxed-out item reads its own level's price here, which
        // is not shown since the panel is then blocked.
        pendingPrice = Production.ResourceDictionaryToArray(cityUnitData.price[priceLevel]);

        // Three outcomes: blocked with no hint hides every fold, blocked with a hint shows only
        // the hint, and unblocked shows either the price fold or, while busy, the running-upgrade
        // fold.
        if (showBlockedState)
        {
            if (string.IsNullOrEmpty(hintMessage))
                SetBottomPanel(false, false, false ,false);
            else
            {
                hintLabel.text = hintMessage;
                SetBottomPanel(true, false, false, true);
            }
        }
        else
        {
            SetBottomPanel(true, !isBusy, isBusy, false);
            if (!isBusy)
            {
                GUIManager.BuildResourceList(pendingPrice, upgradePriceIcons, upgradePriceLabels, upgradePriceGrid);
                // The price list and time are built only when idle; the stored build time is
                // multiplied by 60 before it is formatted.
                upgradeTimeLabel.text = GUIManager.BuildRequiredTimeLabel(cityUnitData.buildingTime[priceLevel] * 60);
            }
        }
    }

    void RefreshCastleLabels()
    {
        // Each building whose allowed copy count rises from the current castle level to the next
        // gets one icon showing the increase. If copyRequire[2] is 1 and copyRequire[3] is 3 at
        // castle level 2, the icon shows 2.
        var shownBuildings = 0;

        // Starting from zero entries means the list ends with one entry per building shown, and
        // each entry is given its 1-based position.
        nextBuildingsIcons.RefreshList(0);
        var buildings = Item.GetAll<CityBuildingData>();
        var current = Production.castleLevel;
        for (var i = 0; i < buildings.Count; i++)
            if (buildings[i].copyRequire[current] < buildings[i].copyRequire[current + 1])
            {
                shownBuildings++;
                nextBuildingsIcons.RefreshList(shownBuildings);
                (nextBuildingsIcons.list[shownBuildings - 1] as BuildingIcon).Set(
                    shownBuildings, 
                    buildings[i].activIcon, 
                    buildings[i].copyRequire[current + 1] - buildings[i].copyRequire[current]);
            }
    }

    void ResetBottomPanel()
    {
        // Puts every bottom-panel tween back at its start and turns its object off, so the next
        // SetBottomPanel fades in from hidden.
        ResetTweener(bottomPanelAlphaTweener);
        ResetTweener(upgradeFoldPositionTweener);
        ResetTweener(upgradeFoldAlphaTweener);
        ResetTweener(currentUpgradeFoldAlphaTweener);
        ResetTweener(hintAlphaTweener);
    }

    void ResetTweener(UITweener tweener)
    {
        // Playing forward before resetting leaves the tween at its start and not running; the
        // object is then deactivated until a fold is shown.
        tweener.PlayForward();
        tweener.ResetToBeginning();
        NGUITools.SetActive(tweener.gameObject, false);
    }

    void SetBottomPanel(
        bool showBottomPanel,
        bool showUpgradeFold = false, 
        bool showCurrentUpgradeFold = false, 
        bool showHint = false)
    {
        // The panel's fade and the upgrade fold's slide both follow showBottomPanel, so they move
        // in or out together.
        SetFold(bottomPanelAlphaTweener, showBottomPanel);
        SetFold(upgradeFoldPositionTweener, showBottomPanel);
        SetFold(upgradeFoldAlphaTweener, showUpgradeFold); 
        SetFold(currentUpgradeFoldAlphaTweener, showCurrentUpgradeFold); 
        SetFold(hintAlphaTweener, showHint);
    }

    void SetFold(UITweener tweener, bool active)
    {
        // Showing turns the object on before the tween starts; hiding only plays the tween in
        // reverse and leaves the object active.
        if (active)
        {
            NGUITools.SetActive(tweener.gameObject, true);
            tweener.PlayForward();

        }
        else
        {
            tweener.PlayReverse();
        }
    }
    #endregion

    #region Specific
    void UnitInfo()
    {        
        // Assumes melee data; the name key comes from the payload's own ID and the description key
        // adds "Description" to it.
        CityMeleeData meleeCityData = cityUnitData as CityMeleeData;
        MeleeData meleeData = meleeCityData.data as MeleeData;

        name = ((ID)cityUnitData.data.ID).ToString();
        description = name + "Description";

        bool showDefense = true;
        bool showDamage = true;
        bool showCost = true;
        // All three stats are always on, so three entries are made and filled in the order
        // defense, attack, price, with index counting along.
        int showAmount = (showDefense ? 1 : 0) + (showDamage ? 1 : 0) + (showCost ? 1 : 0);
        int value;
        int next;
        int max;
        int index = 0;

        statsList.RefreshList(showAmount);

        if (showDefense)
        {
            value = meleeData.maxHP[level];
            // For every stat, value is read at level, next at nextLevel (or the same value once
            // maxed out) and max at lastLevel.
            next = maxedOut ? value : meleeData.maxHP[nextLevel];
            max = meleeData.maxHP[lastLevel];
            (statsList.list[index] as StatProgress).Set(statsIcons[5], "gui_unitinfo_defense", value, next, max);
            index++;
        }

        if (showDamage)
        {

            // Attack is damage divided by attack speed and rounded: damage 30 with attack speed
            // 1.5 gives 20.
            value = Mathf.RoundToInt(meleeData.damage[level] / meleeData.attackSpeed);
            next = maxedOut ? value : Mathf.RoundToInt(meleeData.damage[nextLevel] / meleeData.attackSpeed);
            max = Mathf.RoundToInt(meleeData.damage[lastLevel] / meleeData.attackSpeed);
            // Ranged units get a different attack icon from melee units.
            int icon = (meleeData as RangerData) ? 7 : 4;
            (statsList.list[index] as StatProgress).Set(statsIcons[icon], "gui_unitinfo_attack", value, next, max);
            index++;
        }

        if (showCost)
        {
            value = meleeCityData.hirePrice[level];
            next = maxedOut ? value : meleeCityData.hirePrice[nextLevel];
            max = meleeCityData.hirePrice[lastLevel];
            (statsList.list[index] as StatProgress).Set(statsIcons[3], "gui_unitinfo_price", value, next, max);
            index++;
        }

        // Localize reloads the template before formatting. The literal "{t}" and "{g}" strings
        // take argument slots 0 and 2, so the template reads the time from slot 1 and the space
        // need from slot 3.
        iconInfoLabel.Localize();
        iconInfoLabel.text = string.Format(iconInfoLabel.text, 
                "{t}", string.Format(Localization.Get("timeformat_m"), meleeCityData.hireTime),
                "{g}", meleeData.hireRoom.ToString()); 


        // Six fixed entries; unlike the stat list, attack power here is the raw damage at the
        // current level.
        descriptionList.RefreshList(6);
        (descriptionList.list[0] as StatAdvanced).Set("gui_unitinfo_productiontime", string.Format(Localization.Get("timeformat_m"), meleeCityData.hireTime));
        (descriptionList.list[1] as StatAdvanced).Set("gui_unitinfo_spacerequirement", meleeData.hireRoom.ToString());
        (descriptionList.list[2] as StatAdvanced).Set("gui_unitinfo_movementspeed", meleeData.moveSpeed.ToString());
        (descriptionList.list[3] as StatAdvanced).Set("gui_unitinfo_attackspeed", meleeData.attackSpeed.ToString());
        (descriptionList.list[4] as StatAdvanced).Set("gui_unitinfo_attackpower", meleeData.damage[level].ToString());
        (descriptionList.list[5] as StatAdvanced).Set("gui_unitinfo_attackradius", meleeData.attackRange.ToString());
    }

    void SpellInfo()
    {
        CitySpellData citySpellData = cityUnitData as CitySpellData;
        SpellData spellData = citySpellData.spell;

        name = ((ID)spellData.ID).ToString();
        description = name + "Description";

        // Only these three spells get stats, so every other spell shows an empty stat list.
        bool showDamage = spellData.ID == (int)ID.Fireball || spellData.ID == (int)ID.Quake;
        bool showHealth = spellData.ID == (int)ID.Heal;
        int showAmount = (showDamage ? 1 : 0) + (showHealth ? 1 : 0);
        int value;
        int next;
        int max;
        int index = 0;

        statsList.RefreshList(showAmount);

        if (showDamage)
        {
            // Total effect is per-bullet value times bullet count: 40 per bullet with 3 bullets
            // gives 120.
            value = ((SpellRangedData)spellData).bulletValue[level] * ((SpellRangedData)spellData).bulletCount[level];
            next = maxedOut ? value : ((SpellRangedData)spellData).bulletValue[nextLevel] * ((SpellRangedData)spellData).bulletCount[nextLevel];
            max = ((SpellRangedData)spellData).bulletValue[lastLevel] * ((SpellRangedData)spellData).bulletCount[lastLevel];
            (statsList.list[index] as StatProgress).Set(statsIcons[8], "gui_info_damage", value, next, max);
            index++;
        }

        if (showHealth)
        {
            value = ((SpellRangedData)spellData).bulletValue[level] * ((SpellRangedData)spellData).bulletCount[level];
            next = maxedOut ? value : ((SpellRangedData)spellData).bulletValue[nextLevel] * ((SpellRangedData)spellData).bulletCount[nextLevel];
            max = ((SpellRangedData)spellData).bulletValue[lastLevel] * ((SpellRangedData)spellData).bulletCount[lastLevel];
            (statsList.list[index] as StatProgress).Set(null, "gui_info_heal", value, next, max);
            index++;
        }

        iconInfoLabel.Localize();
        // Argument slots 1 and 3 hold the mana requirement and mana delta, between the literal
        // "{m}" and "{md}" strings.
        iconInfoLabel.text = string.Format(iconInfoLabel.text,
            "{m}", spellData.manaReq,
            "{md}", spellData.delta);

        descriptionList.RefreshList(2);
        (descriptionList.list[0] as StatAdvanced).Set("gui_unitinfo_manareq", spellData.manaReq.ToString());
        (descriptionList.list[1] as StatAdvanced).Set("gui_unitinfo_manadelta", spellData.delta.ToString());
    }

    void HeroInfo()
    {
        MeleeData meleeData = cityUnitData.data as MeleeData;

        // The name key stays the enum name set in RefreshLabels, and the description key adds
        // "Description" to it.
        description = name + "Description";

        bool showDefense = true;
        bool showDamage = true;
        int showAmount = (showDefense ? 1 : 0) + (showDamage ? 1 : 0);
        int value;
        int next;
        int max;
        int index = 0;

        statsList.RefreshList(showAmount);

        if (showDefense)
        {
            value = meleeData.maxHP[level];
            next = maxedOut ? value : meleeData.maxHP[nextLevel];
            max = meleeData.maxHP[lastLevel];
            (statsList.list[index] as StatProgress).Set(statsIcons[5], "gui_unitinfo_defense", value, next, max);
            index++;
        }

        if (showDamage)
        {

            // Heroes round attack per second up, not to nearest as UnitInfo does: 10 damage at
            // attack speed 3 gives 4 here and 3 for a unit.
            value = Mathf.CeilToInt(meleeData.damage[level] / meleeData.attackSpeed);
            next = maxedOut ? value : Mathf.CeilToInt(meleeData.damage[nextLevel] / meleeData.attackSpeed);
            max = Mathf.CeilToInt(meleeData.damage[lastLevel] / meleeData.attackSpeed);
            int icon = (meleeData as RangerData) ? 7 : 4;
            (statsList.list[index] as StatProgress).Set(statsIcons[icon], "gui_unitinfo_attack", value, next, max);
            index++;
        }

        descriptionList.RefreshList(4);
        (descriptionList.list[0] as StatAdvanced).Set("gui_unitinfo_movementspeed", meleeData.moveSpeed.ToString());
        (descriptionList.list[1] as StatAdvanced).Set("gui_unitinfo_attackspeed", meleeData.attackSpeed.ToString());
        (descriptionList.list[2] as StatAdvanced).Set("gui_unitinfo_attackpower", meleeData.damage[level].ToString());
        (descriptionList.list[3] as StatAdvanced).Set("gui_unitinfo_attackradius", meleeData.attackRange.ToString());
    }

    /// <summary>
    /// Each stat appears only when the data is of the matching subtype, tested with Unity's
    /// object-to-bool conversion; the tower data comes from the payload, while the others are casts
    /// of the city data itself.
    /// </summary>
    void BuildingInfo()
    {
        CityBuildingData buildingCityData = cityUnitData as CityBuildingData;
        BuildingData buildingData = buildingCityData.data;
        StorageData storageData = buildingCityData as StorageData;
        MineData mineData = buildingCityData as MineData;
        BarrackData barrackData = buildingCityData as BarrackData;
        TowerData towerData = buildingCityData.data as TowerData;

        // The description key is built before name gets its suffix, so it comes from the plain ID
        // name, for example "X_description" next to "X_name".
        description = name + "_description";
        name = name + "_name";

        bool showDefense = buildingData;
        bool showDamage = towerData;
        bool showCapacity = storageData;
        bool showProductionRate = mineData;
        bool showBarrackCapacity = barrackData;
        bool showCastleLevel = mode == GUIInfoWindowMode.Castle;
        int showAmount = 
            (showDefense ? 1 : 0) 
            + (showDamage ? 1 : 0) 
            + (showCapacity ? 1 : 0) 
            + (showProductionRate ? 1 : 0)
            + (showBarrackCapacity ? 1 : 0)
            + (showCastleLevel ? 1 : 0);
        int value;
        int next;
        int max;
        int index = 0;

        statsList.RefreshList(showAmount);

        if (showDefense)
        {
            value = buildingData.maxHP[level];
            next = maxedOut ? value : buildingData.maxHP[nextLevel];
            max = buildingData.maxHP[lastLevel];
            (statsList.list[index] as StatProgress).Set(statsIcons[5], "gui_unitinfo_defense", value, next, max);
            index++;
        }

        if (showDamage)
        {

            value = Mathf.RoundToInt(towerData.damage[level] / towerData.attackSpeed);
            next = maxedOut ? value : Mathf.RoundToInt(towerData.damage[nextLevel] / towerData.attackSpeed);
            max = Mathf.RoundToInt(towerData.damage[lastLevel] / towerData.attackSpeed);
            int icon = 7;
            (statsList.list[index] as StatProgress).Set(statsIcons[icon], "gui_unitinfo_attack", value, next, max);
            index++;
        }

        if (showCapacity)
        {
            value = storageData.capacity[level];
            next = maxedOut ? value : storageData.capacity[nextLevel];
            max = storageData.capacity[lastLevel];
            (statsList.list[index] as StatProgress).Set(statsIcons[(int)storageData.resorceType - 1], "gui_info_capacity", value, next, max);
            index++;
        }

        if (showProductionRate)
        {
            value = mineData.resourceRate[level];
            next = maxedOut ? value : mineData.resourceRate[nextLevel];
            max = mineData.resourceRate[lastLevel];
            (statsList.list[index] as StatProgress).Set(statsIcons[(int)mineData.resorceType - 1], "gui_info_productionrate", value, next, max);
            index++;
        }

        if (showBarrackCapacity)
        {
            value = barrackData.capacity[level];
            next = maxedOut ? value : barrackData.capacity[nextLevel];
            max = barrackData.capacity[lastLevel];
            (statsList.list[index] as StatProgress).Set(statsIcons[9], "gui_info_capacity", value, next, max);
            index++;
        }

        if (showCastleLevel)
        {
            // The castle's level stat shows the same value for now and next, both 1-based, against
            // the top level.
            value = next = level + 1;
            max = lastLevel + 1;
            (statsList.list[index] as StatProgress).Set(statsIcons[13], "gui_info_level", value, next, max);
            index++;
        }

        if (mode == GUIInfoWindowMode.Castle)
            descriptionList.RefreshList(0);
        else
            descriptionList.RefreshList(0);
    }
    #endregion

    #region Next/Prev unit
    public void ShowNextUnit()
    {
        List<CityMeleeData> listUnit = Item.GetAll<CityMeleeData>();
        // FindIndex gives -1 when the shown data is not in the list, so next then opens the first
        // unit; stepping past the last entry wraps to index 0.
        int index = listUnit.FindIndex((u) => { return u == cityUnitData; }) + 1;
        Show(listUnit[(index >= listUnit.Count) ? 0 : index]);

    }

    public void ShowPrevUnit()
    {
        List<CityMeleeData> listUnit = Item.GetAll<CityMeleeData>();
        int index = listUnit.FindIndex((u) => { return u == cityUnitData; }) - 1;
        // Stepping before the first entry wraps to the last; if the current data is not found the
        // index is -2, which also opens the last unit.
        Show(listUnit[(index < 0) ? listUnit.Count - 1 : index]);
    }

    #endregion

    #region Next/Prev hero
    public void ShowNextHero()
    {
        List<PHeroCamp> listHero = PItem.GetAll<PHeroCamp>();
        // Heroes are matched by comparing each camp's hero with the shown instance; forceMode is
        // false, so the mode passed is ignored and SetUnit picks it again.
        int index = listHero.FindIndex((u) => { return u.hero == unit; }) + 1;
        Show(listHero[(index >= listHero.Count) ? 0 : index].hero, false, GUIInfoWindowMode.Unit);
    }

    public void ShowPrevHero()
    {
        List<PHeroCamp> listHero = PItem.GetAll<PHeroCamp>();
        int index = listHero.FindIndex((u) => { return u.hero == unit; }) - 1;
        Show(listHero[(index < 0) ? listHero.Count - 1 : index].hero, false, GUIInfoWindowMode.Unit);
    }
    #endregion

    #region Next/Prev spell
    public void ShowNextSpell()
    {
        List<CitySpellData> listUnit = Item.GetAll<CitySpellData>();
        int index = listUnit.FindIndex((u) => { return u == cityUnitData; }) + 1;
        Show(listUnit[(index >= listUnit.Count) ? 0 : index]);
    }

    public void ShowPrevSpell()
    {
        List<CitySpellData> listUnit = Item.GetAll<CitySpellData>();
        int index = listUnit.FindIndex((u) => { return u == cityUnitData; }) - 1;
        Show(listUnit[(index < 0) ? listUnit.Count - 1 : index]);
    }
    #endregion

    #region Upgrade
    public void AlphaTweenerCallback(TweenAlpha tweener)
    {
        // Turns the object off once a reversed fade has reached zero alpha, which finishes the
        // hide that SetFold only started.
        if (tweener.value <= 0)
            tweener.gameObject.SetActive(false);
    }

    public void RefreshWaitingTimeLabel()
    {
        // Called on every Production tick while subscribed; Hero has no case, so the label then
        // shows zero time left.
        float timeLeft = 0;

        switch (mode)
        {
            case GUIInfoWindowMode.Unit:
                timeLeft = Production.GetUnitUpgradeTime(Production.lab);
                break;
            case GUIInfoWindowMode.Building:
            case GUIInfoWindowMode.Castle:
                timeLeft = Production.GetBuildingUpgradeTime(unit as PBuilding);
                break;
            case GUIInfoWindowMode.Spell:
                timeLeft = Production.GetSpellUpgradeTime(Production.mageTower);
                break;
        }

        waitingTimeLabel.text = GUIManager.BuildTimeLeftLabel(0, timeLeft);
        completeUpgradeButtonLabel.Localize();
        // The template gets the literal "{re}" in slot 0 and the gem price for the remaining time
        // in slot 1.
        completeUpgradeButtonLabel.text = string.Format(completeUpgradeButtonLabel.text, "{re}", Production.GetTimeGemPrice(timeLeft));
    }

    public void Upgrade()
    {
        // Clicks are ignored until the bottom panel has fully faded in.
        if (bottomPanelAlphaTweener.value < 1)
            return;

        // Clears any custom target first, so this upgrade pays pendingPrice for the shown item.
        UnsetBuildingUpgrade();

        // The flag is cleared before the first RefreshPayWindow, so that call pays at once
        // instead of returning early.
        refreshPayWindowDone = false;
        RefreshPayWindow();
        // Removing before adding keeps exactly one tick handler even when Upgrade is clicked
        // again.
        Production.onTick -= RefreshPayWindow;
        Production.onTick += RefreshPayWindow;
    }

    /// <summary>
    /// Lets outside callers run the pay flow for a building. It forces Building mode but leaves
    /// unit and cityUnitData as they are; with no price given, RefreshPayWindow pays only while the
    /// window is shown.
    /// </summary>
    public void SetToBuildingUpgrade(
        PUnit target,
        EnumDictionary price = null,
        EventHandler confirmFunc = null,
        EventHandler cancelFunc = null)
    {
        customUnit = target;
        customPrice = price;
        customConfirmFunc = confirmFunc;
        customCancelFunc = cancelFunc;
        mode = GUIInfoWindowMode.Building;
        Unsubscribe();
        Subscribe();

        refreshPayWindowDone = false;
        RefreshPayWindow();
        Production.onTick -= RefreshPayWindow;
        Production.onTick += RefreshPayWindow;
    }

    public void UnsetBuildingUpgrade()
    {
        // While the window is shown its event handlers stay, since the open panel still needs
        // them.
        if (!instance.toggle.value)
            Unsubscribe();

        customUnit = null;
        customPrice = null;
        customCancelFunc = customConfirmFunc = null;
    }

    /// <summary>
    /// Static and shared: true means no pay loop is running. Every path that ends the loop sets it
    /// back to true and unhooks RefreshPayWindow.
    /// </summary>
    static bool refreshPayWindowDone = true;

    /// <summary>
    /// Pay is called again on each tick with the current blocking time, so a popup's cost to finish
    /// the blocking work stays up to date until one of the callbacks or a failed Pay ends the loop.
    /// </summary>
    void RefreshPayWindow()
    {
        if (refreshPayWindowDone)
        {
            Production.onTick -= RefreshPayWindow;
            return;
        }

        float blockingTime = 0;

        // blockingTime is the time that blocks this upgrade: the owning building's own upgrade, or
        // another item queued in the same lab or tower. The buyer can pay to finish that first.
        switch (mode)
        {
            case GUIInfoWindowMode.Unit:
                // In unit mode the lab's own upgrade comes first; otherwise another unit queued in
                // the lab blocks. If the lab already holds this same unit, blocking time stays 0.
                if (Production.BuildingIsCurrentlyUpgrading(Production.lab))
                    blockingTime = Production.GetBuildingUpgradeTime(Production.lab);
                else if ((int)Production.lab.queuedUpgrade.Key != cityUnitData.ID)
                    blockingTime = Production.GetUnitUpgradeTime(Production.lab);
                break;
            case GUIInfoWindowMode.Building:
            case GUIInfoWindowMode.Castle:
                var currentBuilding = Production.GetCurrentBuilderTask();
                // The building task being shown and the custom target are not counted as blockers,
                // since they are the upgrade being paid for.
                if (instance.toggle.value && unit as PBuilding == currentBuilding)
                    currentBuilding = null;
                if (currentBuilding != customUnit && currentBuilding != null)
                    blockingTime = Production.GetBuildingUpgradeTime(currentBuilding);

                // A lab or mage tower also adds its own queued research time, so both waits are
                // summed.
                if (unit != null)
                    if (unit.id == (int)ID.Lab && Production.labIsBusy)
                        blockingTime += Production.GetUnitUpgradeTime(Production.lab);
                    else if (unit.id == (int)ID.MageTower && Production.mageTowerIsBusy)
                        blockingTime += Production.GetSpellUpgradeTime(Production.mageTower);

                break;
            case GUIInfoWindowMode.Spell:
                if (Production.BuildingIsCurrentlyUpgrading(Production.mageTower))
                    blockingTime = Production.GetBuildingUpgradeTime(Production.mageTower);
                else if ((int)Production.mageTower.queuedUpgrade.Key != cityUnitData.ID)
                    blockingTime = Production.GetSpellUpgradeTime(Production.mageTower);
                break;
        }

        var result = false;
        // A custom price takes priority; otherwise pendingPrice is paid only while the window is
        // shown, and in any other case result stays false and the loop ends.
        if (customPrice != null)
        {
            result = Production.instance.Pay(
                Production.ResourceDictionaryToArray(customPrice),
                blockingTime, 
                ConfirmUpgrade, 
                CancelUpgrade, 
                CompletePrevious);
        }
        else if (instance.toggle.value)
            result = Production.instance.Pay(pendingPrice, blockingTime, ConfirmUpgrade, CancelUpgrade, CompletePrevious);

        if (!result)
        {
            // When Pay returns false the popup is hidden and all loop state is cleared.
            PopupGUI.instance.HidePopup();
            Production.onTick -= RefreshPayWindow;
            refreshPayWindowDone = true;    
            UnsetBuildingUpgrade();
        }
    }

    void CompletePrevious()
    {
        // Finishes whatever blocked the upgrade: the lab's or mage tower's queue and the
        // building's own upgrade, or the current builder task. It ends the loop but does not start
        // the requested upgrade.
        switch (mode)
        {
            case GUIInfoWindowMode.Unit:
                if (Production.labIsBusy)
                    Production.CompleteUnitUpgrade();
                if (Production.BuildingIsCurrentlyUpgrading(Production.lab))
                    Production.CompleteBuildingUpgrade(Production.lab);
                break;
            case GUIInfoWindowMode.Building:
            case GUIInfoWindowMode.Castle:
                var currentBuilding = Production.GetCurrentBuilderTask();
                if (currentBuilding != null)
                    Production.CompleteBuildingUpgrade(currentBuilding);

                if (unit != null)
                    if (unit.id == (int)ID.Lab && Production.labIsBusy)
                        Production.CompleteUnitUpgrade();
                    else if (unit.id == (int)ID.MageTower && Production.mageTowerIsBusy)
                        Production.CompleteSpellUpgrade();

                break;
            case GUIInfoWindowMode.Spell:
                if (Production.mageTowerIsBusy)
                    Production.CompleteSpellUpgrade();
                if (Production.BuildingIsCurrentlyUpgrading(Production.mageTower))
                    Production.CompleteBuildingUpgrade(Production.mageTower);
                break;
        }
        Production.onTick -= RefreshPayWindow;
        refreshPayWindowDone = true;
    }

    void ConfirmUpgrade()
    {
        // A custom confirm callback replaces the built-in upgrade call completely, so nothing is
        // started in Production here in that case.
        if (customConfirmFunc != null)
        {
            customConfirmFunc();
            customConfirmFunc = null;
            UnsetBuildingUpgrade();
            Production.onTick -= RefreshPayWindow;
            refreshPayWindowDone = true;
            return;
        }

        switch (mode)
        {
            case GUIInfoWindowMode.Unit:
                Production.instance.UpgradeUnit(cityUnitData as CityMeleeData);
                break;
            case GUIInfoWindowMode.Building:
            case GUIInfoWindowMode.Castle:
                // A custom target takes priority over the shown unit and is cleared once it is
                // used.
                if (customUnit != null)
                {
                    Production.UpgradeBuilding(customUnit as PBuilding);
                    customUnit = null;
                }
                else
                    Production.UpgradeBuilding(unit as PBuilding);

                break;
            case GUIInfoWindowMode.Spell:
                Production.instance.Upgrade(cityUnitData as CitySpellData);
                break;
        }
        // Refreshing after the upgrade starts lets the bottom panel switch to its busy state.
        RefreshLabels();
        UnsetBuildingUpgrade();

        Production.onTick -= RefreshPayWindow;
        refreshPayWindowDone = true;
    }

    void CancelUpgrade()
    {
        // Calls the custom cancel callback only once, then clears the custom state and ends the
        // loop.
        if (customCancelFunc != null)
        {
            customCancelFunc();
            customCancelFunc = null;
        }

        UnsetBuildingUpgrade();
        Production.onTick -= RefreshPayWindow;
        refreshPayWindowDone = true;
    }
    #endregion

    #region Fast complete

    /// <summary>
    /// Chooses the mode from the target, checking the castle first. Only the castle and building
    /// branches update cityUnitData; a barrack hands off to its own window and changes nothing
    /// here; and if no branch matches, the earlier mode is kept.
    /// </summary>
    public void SetToCompleteBuildingUpgrade(PUnit target)
    {
        if (target.id == (int)ID.Castle)
        {
            cityUnitData = target.data as CityUnitData;
            mode = GUIInfoWindowMode.Castle;
        }
        else if (Production.BuildingIsCurrentlyUpgrading(target as PBuilding))
        {
            cityUnitData = target.data as CityUnitData;
            mode = GUIInfoWindowMode.Building;
        }
        else if (target is PHeroCamp)
        {
            mode = GUIInfoWindowMode.Hero;
        }
        else if (target is PLab)
        {
            mode = GUIInfoWindowMode.Unit;
        }
        else if (target is PMageTower)
        {
            mode = GUIInfoWindowMode.Spell;
        }
        else if (target is PBarrack)
        {
            GUIBarrackWindow.instance.CompleteQueue();
            return;
        }

        unit = target;
        Unsubscribe();
        Subscribe();

        // Starts a finish-now loop like the upgrade loop but with no done flag; it is unhooked by
        // confirm, cancel or CompleteRefresh.
        RefreshPayTimeWindow();
        Production.onTick -= RefreshPayTimeWindow;
        Production.onTick += RefreshPayTimeWindow;
    }

    public void UnsetCompleteBuildingUpgrade()
    {
        if (!instance.toggle.value)
            Unsubscribe();
    }

    public void CompleteUpgrade()
    {
        // The same fade-in gate as Upgrade.
        if (bottomPanelAlphaTweener.value < 1)
            return;

        RefreshPayTimeWindow();
        Production.onTick -= RefreshPayTimeWindow;
        Production.onTick += RefreshPayTimeWindow;
    }

    public void CompleteRefresh(int id)
    {
        // Upgrades of other units or spells do not refresh the window, nor does any upgrade while
        // it has shown none.
        if (cityUnitData == null || id != cityUnitData.ID)
            return;

        RefreshLabels();
        // Once the timer being priced has finished, a pending finish-now popup has nothing left to
        // sell, so it is closed and the loop is stopped.
        if (PopupGUI.instance.finishNowIsPending)
        {
            PopupGUI.instance.HidePopup();
            Production.onTick -= RefreshPayTimeWindow;
        }
    }

    public void CompleteRefresh(PBuilding building)
    {
        // Unlike the ID overload, this refreshes on any building completion, because it changes
        // what other blocked states show; the popup is handled only for the shown building.
        RefreshLabels();
        if (building != unit as PBuilding)
            return;
        if (PopupGUI.instance.finishNowIsPending)
        {
            PopupGUI.instance.HidePopup();
            Production.onTick -= RefreshPayTimeWindow;
        }
        UnsetCompleteBuildingUpgrade();
    }

    void RefreshPayTimeWindow()
    {
        // Re-priced on every tick as the remaining time falls; Hero reads the camp's respawn timer
        // instead of an upgrade timer.
        float timeLeft = 0;

        switch (mode)
        {
            case GUIInfoWindowMode.Unit:
                timeLeft = Production.GetUnitUpgradeTime(Production.lab);
                break;
            case GUIInfoWindowMode.Building:
            case GUIInfoWindowMode.Castle:
                timeLeft = Production.GetBuildingUpgradeTime(unit as PBuilding);
                break;
            case GUIInfoWindowMode.Spell:
                timeLeft = Production.GetSpellUpgradeTime(Production.mageTower);
                break;
            case GUIInfoWindowMode.Hero:
                timeLeft = Production.GetHeroRespawnTime(unit as PHeroCamp);
                break;
        }

        Production.instance.Pay(timeLeft, ConfirmCompleteUpgrade, CancelCompleteUpgrade, false);
    }

    void ConfirmCompleteUpgrade()
    {
        // Finishes the timer that matches the mode, then refreshes so the panel stops showing the
        // running upgrade.
        switch (mode)
        {
            case GUIInfoWindowMode.Unit:
                Production.CompleteUnitUpgrade();
                break;
            case GUIInfoWindowMode.Building:
            case GUIInfoWindowMode.Castle:
                Production.CompleteBuildingUpgrade(unit as PBuilding);
                break;
            case GUIInfoWindowMode.Spell:
                Production.CompleteSpellUpgrade();
                break;
            case GUIInfoWindowMode.Hero:
                Production.CompleteHeroRespawn(unit as PHeroCamp);
                break;
        }
        RefreshLabels();
        
        Production.onTick -= RefreshPayTimeWindow;
        UnsetCompleteBuildingUpgrade();
    }

    void CancelCompleteUpgrade()
    {
        // Stops the finish-now loop and drops the event handlers if the window is hidden.
        Production.onTick -= RefreshPayTimeWindow;
        UnsetCompleteBuildingUpgrade();
    }


    #endregion
}
