/*
 * Heals every unit of targetTeam within range by value as soon as it starts, then destroys itself
 * after 2.5 seconds; Bang does nothing without a battle unit manager.
 */
using UnityEngine;
using System.Collections.Generic;

public class Heal : MagicBullet
{
    protected override void Start()
    {
        base.Start();
        Bang();
        Destroy(gameObject, 2.5f);
    }
    protected override void Bang()
	{
		BattleUManager manager = Static.instance.uManager as BattleUManager;
		if(manager == null) return;
		
		List<DamageDealer> units = manager.getUnitsByTeam(targetTeam);
		foreach (var item in units)
		{
			if(Vector3.Distance(item.transform.position, transform.position) <= range)
			{
                item.TakeHeal(value);
			}
		}
	}
}
