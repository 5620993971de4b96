/*
 * Defense battle variant: Awake clears the map through the WaveGenerator, then spawns every unique
 * unit that lacks an object, at its saved position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DefenseUManager : BattleUManager
{
	[NonSerialized]
	public WaveGenerator generator;

	public override void Awake(){
		base.Awake();
		generator = GetComponent<WaveGenerator>();
		generator.cleanMap();

		List<PUniqueUnit> all = PItem.GetAll<PUniqueUnit>();

		foreach (PUniqueUnit pUnit in all) {
			if(pUnit.unit == null){
				spawn(pUnit);
			}
		}
	}

	/// <summary>
	/// City data is unwrapped to its inner data. Unique units move their parent to the stored pos
	/// and join generator.tiles. A portal that is a DamageDealer becomes Furniture, so enemy
	/// searches skip it. No profile is loaded here.
	/// </summary>
	public override Unit spawn (PUnit pData){
		IUnitData entData = Data.GetByID(pData.id) as IUnitData;
		Unit unit;
		if( entData as CityUnitData ){
			unit=spawn( ((CityUnitData) entData).data, pData.level);
		} else {
			unit=spawn(entData, pData.level);
		}
		unit.pData = pData;
		if (pData is PUniqueUnit) {
			unit.transform.parent.position = (pData as PUniqueUnit).pos;
			if(generator != null){
				generator.tiles.Add(unit.transform.parent.gameObject);
			}
			if(pData.data.getID() == (int)ID.Portal && unit is DamageDealer ){
				(unit as DamageDealer).team = UnitTeam.Furniture;
			}
		}
		return unit;
	}

	public override Unit AttachUnitScript(GameObject entObject, IUnitData entData){

		if (entData.getID () == (int)ID.HumanCamp_Combat ) {
			entObject.AddComponent<BattleBarrack>();
		} else if (entData.getID () == (int)ID.HeroCamp_Combat ) {
			entObject.AddComponent<BattleHeroCamp>();
		}
		return base.AttachUnitScript (entObject, entData);
	}

}
