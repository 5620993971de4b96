using UnityEngine;

/// <summary>
/// Fires once when a unit's HP falls to HPPercent of its max at the current level.
/// </summary>
public class DamageTrigger : TriggerBase
{
    //HP percent to trigger at
	public float HPPercent;
    //event which is called when hp drops lower
    public TriggerEvent damagedEnough;

    //test for trigger reaction
    public virtual void tryTrigger(DamageDealer unit)
	{
        //compare percents
        if ((float)unit.HP / unit.data.maxHP[unit.idx] <= HPPercent/100f)
        {
            unit.onHpChanged -= new DamageDealer.DamageDealerEventHandler(tryTrigger);

            // Keeps the unit alive at 1 HP so the scenario decides its death; it is only flagged
            // dead.
            if (unit.HP <= 0) unit.HP = 1;
            unit.dead = true;
            //play everything associated
            damagedEnough();
            //destroy this trigger
            Destroy(this);
        }
	}
}
