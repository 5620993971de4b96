/*
 * Builds takeOver, a map from unit ID to a cloned Data asset whose HP or damage values are
 * replaced by the configured overrides, leaving the originals found through Item.GetAll untouched.
 * init has to run before takeOver is read; Start removes the component when there are no
 * overrides.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitStatOverride : MonoBehaviour 
{
	public SingleOverride[] overrides;

	public enum OverrideStat { HP=0, damage = 1, range=2}

	[System.Serializable]
	public class SingleOverride
	{
		public ID target;
		public OverrideStat targetStat;
		public float newValue;
	}

	public Dictionary<ID, Data> takeOver = new Dictionary<ID, Data>();

	void Start ()
	{
		if (overrides.Length == 0) Destroy(this);
	}

	public void init ()
	{
		for(int i=0;i<overrides.Length;i++)
		{
			Data clone = null;
			// Several overrides for one ID all edit the same clone.
			if(takeOver.ContainsKey(overrides[i].target))
			{
				clone = takeOver[overrides[i].target];
			}
			else
			{
				Data original = Item.GetAll<Data>().Find(x=> x.ID == (int)overrides[i].target);
				if(original == null)
				{
					continue;
				}
				clone = Instantiate(original) as Data;
			}

			if(overrides[i].targetStat == OverrideStat.HP)
			{
				if(!(clone as UnitData))
				{
					continue;
				}
				// Every level gets the same value, truncated to int, so 12.7 becomes 12.
				for(int l = 0;l<clone.maxLevel;l++)
				{
					(clone as UnitData).maxHP[l] = (int)overrides[i].newValue;
				}
			}
			else if(overrides[i].targetStat == OverrideStat.damage)
			{
				// Checked in this order; for SpellRangedData the value goes into bulletValue.
				if(clone as MeleeData)
				{
					for(int l = 0;l<clone.maxLevel;l++)
					{
						(clone as MeleeData).damage[l] = (int)overrides[i].newValue;
					}
				}
				else if(clone as TowerData)
				{
					for(int l = 0;l<clone.maxLevel;l++)
					{
						(clone as TowerData).damage[l] = (int)overrides[i].newValue;
					}
				}
				else if(clone as SpellRangedData)
				{
					for(int l = 0;l<clone.maxLevel;l++)
					{
						(clone as SpellRangedData).bulletValue[l] = (int)overrides[i].newValue;
					}
				}
				else
				{
				 	continue;
				}
			}
			// A fresh clone that reached a continue above is never stored.
			if(!takeOver.ContainsKey(overrides[i].target))
			{
				takeOver[overrides[i].target] = clone;
			}
		}
	}
}
