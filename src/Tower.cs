using UnityEngine;

/// <summary>
/// Battle tower: shoots the nearest enemy within its data's attack range, with its data's damage,
/// once every attackSpeed seconds.
/// </summary>
public class Tower : BattleBuilding
{
	// Set on the tower's prefab, like RangerData.bulletPrefab for archers.
	[SerializeField] private GameObject bulletPrefab;

	BattleUManager uManager;
	float nextShot;

	protected override void Start()
	{
		base.Start();
		uManager = Static.instance.uManager as BattleUManager;
	}

	void Update()
	{
		if (Time.time < nextShot)
			return;

		DamageDealer target = null;
		float min = data.attackRange;
		foreach (DamageDealer enemy in uManager.GetEnemies(team))
		{
			// Units stopped at the end of the battle (BattleUManager.stopAllUnits) are left alone.
			if (!enemy.enabled)
				continue;
			float dist = Vector3.Distance(transform.position, enemy.transform.position);
			if (dist <= min)
			{
				min = dist;
				target = enemy;
			}
		}

		if (target == null)
			return;

		nextShot = Time.time + data.attackSpeed;
		Bullet.Spawn(bulletPrefab.transform, transform.position, target, data.damage[idx], this);
	}
}
