/*
 * Battle-side barracks. On Start it spawns one defender for each amount of each unit entry in its
 * profile. Each defender is bound to the barracks position with a 7.5 search radius and placed at
 * a random point around the parent's collider center.
 */
using UnityEngine;

public class BattleBarrack : BattleBuilding
{
    protected override void Start()
    {
        base.Start();
        InitialPopulate();
    }

    public void InitialPopulate()
    {
        // A profile that isn't a PBarrack yields no defenders.
        var barrack = pData as PBarrack;

        if (barrack == null)
            return;

        foreach (var u in barrack.units)
            for (int i = 0; i < u.amount; i++)
                PopulateBarrack(u.id);
    }
    
    public void PopulateBarrack(int id)
    {
        var data = (Data.GetByID(id) as CityUnitData);
        var defender = Static.instance.uManager.spawn(data.data.ID, 0, false, true);
        var attacker = defender as Attacker;

        attacker.defendPoint = transform.position;
        attacker.searchRadius = 7.5f;

        defender.transform.parent = transform.parent;
        defender.transform.localPosition = GetRandomLocalPoint();
    }
	
	/// <summary>
	/// Point relative to the parent. A random radius from 1 to 1.65 is applied to both x and z,
	/// giving a distance of radius times √2 (about 1.41 to 2.33) from the center. The offset is
	/// then passed through RotateY with a whole number from 0 to 359.
	/// </summary>
	public virtual Vector3 GetRandomLocalPoint()
	{
		Vector3 center = transform.parent.collider.bounds.center - transform.parent.position;
		float radius = UnityEngine.Random.Range(1, 1.65f);
		Vector3 addition = new Vector3(radius, 0, radius);
		addition = addition.RotateY(UnityEngine.Random.Range(0, 360));

		return center + addition;
	}
}
