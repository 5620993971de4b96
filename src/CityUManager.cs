/*
 * Sets up city units. Once the combat tutorial is done, Awake spawns each unique unit that has no
 * object yet and reloads the profile of the rest. AttachUnitScript chooses a component by data
 * type or ID, and AttachObjects places buildings on islands.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CityUManager : UnitManager {

	public override void Awake ()
	{
		base.Awake();
		if (Player.combatTutorialComplete) {
			List<PUniqueUnit> all = PItem.GetAll<PUniqueUnit>();

			foreach (PUniqueUnit pUnit in all) {
				if(pUnit.unit == null){
					pUnit.unit = spawn(pUnit);
				} else {
					pUnit.unit.loadProfile();
				}
			}
		}

	}
	
	public override Unit AttachUnitScript(GameObject entObject, IUnitData entData){
		Unit script = entObject.GetComponent<Unit>();
		// The first match wins, so the specific types and IDs are tried before the general
		// CityBuildingData and mover cases. With no match, null is returned and UnitManager.spawn
		// adds a plain Unit.
		if (script == null) {
			if(entData as BarrackData){
				script=entObject.AddComponent<Barrack>();
			} else if(entData as MineData){
				script=entObject.AddComponent<Mine>();
			} else if(entData as StorageData){
				script=entObject.AddComponent<Store>();
			} else if(entData as MageTowerData){
				script=entObject.AddComponent<MageTower>();
			} else if(entData.getID() == (int)ID.Portal){
				script=entObject.AddComponent<Portal>();
			} else if(entData.getID() == (int)ID.HeroCamp){
				script=entObject.AddComponent<HeroCamp>();
			} else if(entData.getID() == (int)ID.Lab){
				script=entObject.AddComponent<Lab>();
			} else if(entData as CityBuildingData != null){
				script=entObject.AddComponent<CityBuilding>();
			} else if(entData as CityMeleeData != null || entData.getID() == (int)ID.Worker || entData.getID() == (int)ID.Enchantress || entData.getID() == (int)ID.Champion ){
				script=entObject.AddComponent<CityMover>();
			} 
		}
		return script;
	}


	public override void AttachObjects(Unit unit){
		CityBuilding cb = unit as CityBuilding;
		if (cb != null) {
			IslandData island = Item.GetAll<IslandData>().Find(x => x.size == cb.data.data.islandSize);
			if (island != null){
				GameObject island_obj = Instantiate(island.prefab) as GameObject;
				island_obj.name = island_obj.name.Replace("(Clone)", string.Empty);
				
				// Parenting and then copying the position makes the unit's former world position
				// its offset on the island.
				unit.transform.parent = island_obj.transform;
				unit.transform.localPosition = unit.transform.position;
			}
		}
	}

}
