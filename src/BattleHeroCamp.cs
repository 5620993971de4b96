using UnityEngine;

/// <summary>
/// Hero camp in a town defence: the camp's hero, unless it is still respawning, comes out to
/// guard it, like the soldiers of a BattleBarrack.
/// </summary>
public class BattleHeroCamp : BattleBuilding
{
	protected override void Start()
	{
		base.Start();

		var camp = pData as PHeroCamp;
		if (camp == null || Production.GetHeroRespawnTime(camp) > 0f)
			return;

		// The hero's ID is its city entry; the battle unit is the data it wraps.
		var cityData = Data.GetByID(camp.hero.id) as CityUnitData;
		var hero = Static.instance.uManager.spawn(cityData.data, camp.hero.level) as Attacker;
		hero.pData = camp.hero;
		hero.team = team;
		hero.defendPoint = transform.position;
		hero.searchRadius = 7.5f;

		hero.transform.parent = transform.parent;
		Vector3 center = transform.parent.collider.bounds.center - transform.parent.position;
		hero.transform.localPosition = center + new Vector3(1.3f, 0f, 1.3f).RotateY(Random.value * Mathf.PI * 2f);
	}
}
