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

	/// <summary>
	/// Cloned Data per target id, so overrides never change the shared originals.
	/// </summary>
	public Dictionary<ID, Data> takeOver = new Dictionary<ID, Data>();

	void Start ()
	{
		if (overrides.Length == 0) Destroy(this);
	}

	public void init ()
	{
		for(int i=0;i<overrides.Length;i++)
		{
			Data temp = null;
			// Several overrides of one target apply to the same clone.
			if(takeOver.ContainsKey(overrides[i].target))
			{
				temp = takeOver[overrides[i].target];
			}
			else
			{
				Data main = Item.GetAll<Data>().Find(x=> (int)x.ID == (int)overrides[i].target);
				// Overrides for ids without Data are skipped.
				if(main == null)
				{
					continue;
				}
				temp = Instantiate(main) as Data;
			}

			if(overrides[i].targetStat == OverrideStat.HP)
			{
				if(!(temp as UnitData))
				{
					continue;
				}
				// The new value is written to every level below maxLevel and truncated to int.
				for(int l = 0;l<temp.maxLevel;l++)
				{
					(temp as UnitData).maxHP[l] = (int)overrides[i].newValue;
				}
			}
			else if(overrides[i].targetStat == OverrideStat.damage)
			{
				if(temp as MeleeData)
				{
					for(int l = 0;l<temp.maxLevel;l++)
					{
						(temp as MeleeData).damage[l] = (int)overrides[i].newValue;
					}
				}
				else if(temp as TowerData)
				{
					for(int l = 0;l<temp.maxLevel;l++)
					{
						(temp as TowerData).damage[l] = (int)overrides[i].newValue;
					}
				}
				else if(temp as SpellRangedData)
				{
					for(int l = 0;l<temp.maxLevel;l++)
					{
						(temp as SpellRangedData).bulletValue[l] = (int)overrides[i].newValue;
					}
				}
				else
				{
				 	// Types without a damage field are skipped and never stored.
				 	continue;
				}
			}
			// A clone whose stat was skipped is still stored when another override kept it.
			if(!takeOver.ContainsKey(overrides[i].target))
			{
				takeOver[overrides[i].target] = temp;
			}
		}
	}
}
