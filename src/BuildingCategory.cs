/*
 * Implements mutually exclusive category tabs for the building shop. Every instance registers in
 * the static categories list, and all tabs share the static activeFilter and onPress. On enable,
 * each tab resets the filter to the default category, highlights itself if it is that category,
 * and shows how many more buildings of its category can still be built. Pressing a tab deactivates
 * the others and fades the view panel; only after the fade does it switch activeFilter and fire
 * onPress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingCategory : GUIItem
{
    private static Category defaultCategory = Category.Army;
    public static List<BuildingCategory> categories = new List<BuildingCategory>();
    public static Category activeFilter = Category.Army;

    public Category category;
    [SerializeField] private UILabel label;
    public delegate void EventHandler();
    public static EventHandler onPress;

    [SerializeField] private UIPanel viewPanel;
    [SerializeField] private TweenAlpha highlightTweener;
    [SerializeField] private TweenScale buttonScaleTweener;
    [SerializeField] private TweenColor iconColorTweener;
    [HideInInspector] public bool active = false;

    void Awake()
    {
        categories.Add(this);
    }

    void OnDestroy()
    {
        categories.Clear();
    }

    private void OnEnable()
    {
        viewPanel.alpha = 1;


        activeFilter = defaultCategory;
        active = (category == defaultCategory);

        if (active)
        {
            highlightTweener.PlayForward();
            buttonScaleTweener.PlayForward();
            iconColorTweener.PlayForward();
        }
        else
        {
            highlightTweener.PlayReverse();
            buttonScaleTweener.PlayReverse();
            iconColorTweener.PlayReverse();
        }

        int amount = 0;

        // The remaining count is the sum of amountAvailable over the category minus every owned
        // building of those types. Limits 3 and 2 with four owned give 1; the label is hidden at
        // zero or below.
        List<CityBuildingData> allBuildingData = Item.GetAll<CityBuildingData>();
        List<PBuilding> ownedBuildings = PItem.GetAll<PBuilding>();

        foreach (var item in allBuildingData)
        {
            if (item.category == category)
            {
                amount += item.amountAvailable;
                foreach (var builded in ownedBuildings)
                {
                    if (builded.id == item.ID)
                    {
                        amount--;
                    }
                }
            }
        }
        if (amount <= 0)
        {
            NGUITools.SetActive(label.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(label.gameObject, true);
            label.Localize();
            label.text = string.Format(label.text, amount.ToString());
        }
    }

    public void Press()
    {
        // Pressing the already active tab, or pressing during an animation, does nothing.
        if (animation.isPlaying || active)
            return;

        foreach (BuildingCategory bc in categories)
        {
            if (bc != this && bc.active)
                bc.Deactivate();
        }

        // StopCoroutine by name only affects routines that were started by name, which is why the
        // routine is started with a string. A repeated press restarts it.
        StopCoroutine("PressRoutine");
        StartCoroutine("PressRoutine");
    }

    private IEnumerator PressRoutine()
    {
        viewPanel.animation.PlayForward("ViewPanelFade");
        Activate();
        // The filter change and onPress wait until the forward fade has finished; the fade then
        // plays backward.
        while (viewPanel.animation.isPlaying) { yield return null; }
        activeFilter = category;

        if (onPress != null)
            onPress();

        viewPanel.animation.PlayBackward("ViewPanelFade");
    }

    public void Activate()
    {
        active = true;
        highlightTweener.PlayForward();
        buttonScaleTweener.PlayForward();
        iconColorTweener.PlayForward();
    }

    public void Deactivate()
    {
        active = false;
        highlightTweener.PlayReverse();
        buttonScaleTweener.PlayReverse();
        iconColorTweener.PlayReverse();
    }
}
