/*
 * Hero camp that keeps a single hero on it. The profile picks the hero id. After loading or
 * finished construction, the existing hero is destroyed and a new one is spawned near the camp and
 * handed to CityMover.Set with this camp.
 */
using UnityEngine;

public class HeroCamp : CityBuilding
{
    private Unit population;

    public PHeroCamp pData
    {
        get { return _pData as PHeroCamp; }
    }

    protected override void createProfile()
    {
        var pHC = new PHeroCamp();

        _pData = pHC;

        pHC.hero = new PHero();

        // When GetAll returns exactly one camp profile, the hero is Champion; otherwise it is
        // Enchantress.
        if (PItem.GetAll<PHeroCamp>().Count == 1)
            pHC.hero.id = (int)ID.Champion;
        else
            pHC.hero.id = (int)ID.Enchantress;
    }

    protected override void OnLoaded()
    {
        base.OnLoaded();

        Repopulate();
    }

    public override void OnConstructionFinished()
    {
        base.OnConstructionFinished();

        Repopulate();
    }

    public void InitialPopulate()
    {
        if (pData == null)
            return;

        Populate(pData.hero.id);
    }

    public void Repopulate()
    {
        // Unity's bool test also skips a hero that is already destroyed.
        if (population)
            Destroy(population.gameObject);

        InitialPopulate();
    }
	
	public void Populate(int id)
	{
		var hero = Static.instance.uManager.spawn(id, 0, false, true);
        var uc = hero.GetComponent<UnitComponent>();

        if (uc != null)
            uc.ToggleRendererToDefault();
		
		population = hero;
		
		hero.transform.parent = transform.parent;
		hero.transform.localPosition = GetRandomLocalPoint();
		
		(hero as CityMover)
             .Set(this, true, 2, 10f);
	}

    public override Vector3 GetRandomLocalPoint()
	{
		Vector3 center = transform.parent.collider.bounds.center - transform.parent.position;
		// The radius runs from 0 to 1 on x and z, so the point lies within √2 of the center,
		// closer in than the base class's range.
		float radius = UnityEngine.Random.Range(0f, 1f);
		Vector3 addition = new Vector3(radius, 0, radius);
		addition = addition.RotateY(UnityEngine.Random.Range(0, 360));

		return center + addition;
	}
}
