using UnityEngine;

/// <summary>
/// Damage trigger that fully heals its unit while the healer exists, instead of firing once.
/// </summary>
public class HealerProtection : DamageTrigger 
{
	public SceneTalk hint;

	public GameObject healParticlesPrefab;

	public GameObject healer;

	void Start ()
	{
		GetComponent<DamageDealer>().onHpChanged += new DamageDealer.DamageDealerEventHandler(tryTrigger);
		// An id of -1 is never current, so the hint's own completion does not advance the
		// scenario.
		hint.id = -1;
	}

	public override void tryTrigger (DamageDealer unit)
	{
		//if hp is low enough
		if ((float)unit.HP / unit.data.maxHP[unit.idx] <= HPPercent/100.0f)
		{
			//if healer is gone, stop protecting
			if (healer == null)
			{
				unit.onHpChanged -= new DamageDealer.DamageDealerEventHandler(tryTrigger);
				Destroy(this);
			}
			else
			{
				hint.play();
				unit.HP = unit.data.maxHP[unit.idx];

				//create particle effect
				GameObject eff = Instantiate(healParticlesPrefab) as GameObject;
				eff.transform.position = transform.position;
				eff.SetActive(true);
			}
		}
	}

	//dont kill self when needed
	public override void killTrigger ()
	{
	}
}
