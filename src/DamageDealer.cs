using UnityEngine;

/// <summary>
/// Unit with hit points and a team. Every hit goes through TakeDamage(int), so the overrides of
/// walls and lootable buildings also see melee hits.
/// </summary>
public class DamageDealer : Unit
{
	public delegate void DamageDealerEventHandler(DamageDealer unit);
	public DamageDealerEventHandler onHpChanged;
	// Raised once, when the hit points run out.
	public DamageDealerEventHandler onHpRanOut;

	public new UnitData data
	{
		get { return _data as UnitData; }
		set { _data = value; }
	}

	public int HP;
	public UnitTeam team;
	public bool dead;

	protected UnitComponent unitComponent;

	protected override void Awake()
	{
		base.Awake();
		unitComponent = GetComponent<UnitComponent>();
		// Awake runs once, while Start runs again on every level change.
		if (FloatingGUI.instance)
			FloatingGUI.instance.DispatchHealtbar(this);
	}

	public virtual void TakeDamage(int damageTaken)
	{
		if (dead) return;
		HP -= damageTaken;

		if (unitComponent && unitComponent.enabled)
		{
			unitComponent.ToggleRendererToFlash();
			unitComponent.Flash();
		}

		if (onHpChanged != null) onHpChanged(this);

		// A listener may have kept the unit alive (DamageTrigger sets dead itself).
		if (HP <= 0 && !dead)
		{
			dead = true;
			if (onHpRanOut != null) onHpRanOut(this);
		}
	}

	public virtual void TakeDamage(int damageTaken, DamageDealer from)
	{
		TakeDamage(damageTaken);
	}

	public void TakeHeal(int value)
	{
		HP = Mathf.Min(HP + value, data.maxHP[idx]);
		if (onHpChanged != null) onHpChanged(this);
	}

	public virtual void OnDeath()
	{
		dead = true;
	}
}
