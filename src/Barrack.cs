/*
 * Keeps the unit objects shown around a city barrack in step with its saved profile. Start finds
 * the profile's position in Production.barracks and uses that index to pick the flag sprite; after
 * two frames it repopulates if level is above zero, and OnLoaded repopulates at end of frame.
 * Repopulate destroys every tracked unit, clears the list and respawns one unit per amount in each
 * stack, parenting each to the barrack's parent and handing it to CityMover.Set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;




public class Barrack : CityBuilding
{
    [HideInInspector]
    public PBarrack barracks;
    public PBarrack pData
    {
        get
        {
            return _pData as PBarrack;
        }
    }
    override protected void createProfile() { _pData = new PBarrack(); }
    private readonly List<Unit> population = new List<Unit>();

    [SerializeField] private SpriteRenderer barrackIcon;

    protected IEnumerator Start()
    {
        base.Start();
        // The profile is matched with ==, so a profile not yet in the list gets index Count, the
        // slot it would take if appended, and barracksIcons must reach that index.
        index = Production.barracks.FindIndex(delegate (PBarrack pb) { return pb == pData; });
        if (index == -1)
            index = Production.barracks.Count;

        barrackIcon = transform.Search("Flag").GetComponent<SpriteRenderer>();
        barrackIcon.sprite = GUIManager.instance.barracksIcons[index];


        yield return null;
        yield return null;

        if (level > 0)
            Repopulate();
    }

    protected override void OnLoaded()
    {
        base.OnLoaded();
        StartCoroutine(DelayedRepopulate());
    }

    public void InitialPopulate()
    {
        if (pData == null)
            return;

        foreach (var stack in pData.units)
        {
            // A stack with amount 3 spawns three units of that id.
            for (int i = 0; i < stack.amount; i++)
                PopulateBarrack(stack.id);
        }
    }

    IEnumerator DelayedRepopulate()
    {
        yield return new WaitForEndOfFrame();
        Repopulate();
    }

    public void Repopulate()
    {
        foreach (var unit in population)
        {
            if (unit && unit.gameObject)
                Destroy(unit.gameObject);
        }
        population.Clear();

        InitialPopulate();
    }

    public void PopulateBarrack(int id)
    {
        Unit unit = Static.instance.uManager.spawn(id, 0, false, true);

        UnitComponent component = unit.GetComponent<UnitComponent>();
        if (component)
            component.ToggleRendererToDefault();

        population.Add(unit);

        unit.transform.parent = transform.parent;
        // Unlike SmoothPopulateBarrack, this puts the unit at a random local point and passes
        // false to CityMover.Set.
        unit.transform.localPosition = GetRandomLocalPoint();

        (unit as CityMover).Set(this, false, 7.5f, 45f);

    }

    public void SmoothPopulateBarrack(int id)
    {
        if (!transform)
            return;

        Unit unit = Static.instance.uManager.spawn(id, 0, false, true);

        UnitComponent component = unit.GetComponent<UnitComponent>();
        if (component)
            component.ToggleRendererToDefault();

        
        population.Add(unit);

        unit.transform.parent = transform.parent;
        
        (unit as CityMover).Set(this, true, 7.5f, 45f);
    }


}
