/*
 * Ranged attacker. Instead of damaging the target directly, it spawns a projectile from its data's
 * bullet prefab aimed at the target. Before each repath and each search it switches to the closest
 * enemy within attack range, so it fires at whatever is nearest rather than at what the pathfinder
 * chose.
 */
using UnityEngine;
using System.Collections.Generic;

public class Archer : Attacker
{
    public RangerData data
    {
        get { return _data as RangerData; }
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// AttackTarget sets isAttacking. Clearing it first means each swing spawns at most one bullet,
    /// however often this is called.
    /// </summary>
    public override void doAttack()
    {
        if (!isAttacking)
            return;

        isAttacking = false;
		
		if (unitComponent && unitComponent.hasAttackSound)
        	SoundManager.Play(unitComponent.attackClipName, transform.position, 1f);

        // Damage is read from the data's damage array at index idx and handed to the bullet with
        // this unit as the source.
        Bullet.Spawn(
            data.bulletPrefab.transform, transform.position, 
            target, data.damage[idx], this
        );
    }

    public override void CheckPath(Vector3 position)
    {
        var nearest = SearchTargetByDist();
        // The target is switched only when a different enemy is in range. The path then aims at
        // that enemy's position plus the current attackOffset, which OnPathCalc recomputes once
        // the new path arrives.
        if (nearest != null && nearest != target)
        {
            SetTarget(nearest);
            position = targetTrans.position + attackOffset;
        }

        base.CheckPath(position);
    }

    /// <summary>
    /// Linear scan. min starts at attackRange, so enemies beyond range are ignored and null means
    /// none is in range. Because the test is &lt;=, ties go to the later entry: with range 5 and
    /// enemies at 6, 3 and 3, the third one wins.
    /// </summary>
    DamageDealer SearchTargetByDist()
    {
        List<DamageDealer> enemies = uManager.GetEnemies(team);
        float min = data.attackRange;
        DamageDealer nearest = null;

        for (int i = 0; i < enemies.Count; i++)
        {
            float dist = Vector3.Distance(trans.position, enemies[i].transform.position);

            if (dist <= min)
            {
                min = dist;
                nearest = enemies[i];
            }
        }

        return nearest;
    }

    /// <summary>
    /// A cheap range scan comes first. Only when nothing is in range does it fall back to the
    /// throttled pathfinding search in Attacker.
    /// </summary>
    public override void SearchTarget()
    {
        changeAnim(anim.stay);

        DamageDealer nearest = SearchTargetByDist();

        if (nearest != null)
            SetTarget(nearest);
        else
            base.SearchTarget();
    }
}
