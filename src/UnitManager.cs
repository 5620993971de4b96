/*
 * Base unit registry. Awake registers the manager with Static and deserializes every scene Unit.
 * spawn instantiates data visuals and lets subclasses pick the component through AttachUnitScript
 * and add extra objects through AttachObjects. kill removes and destroys a unit.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitManager : MonoBehaviour {
	protected List<Unit> units = new List<Unit>();

	public virtual void Awake(){
		if(Static.instance != null)
			Static.instance.uManager = this;

		foreach(Unit script in FindObjectsOfType<Unit>()){
			script.Deserialize();
			units.Add(script);
		}
	}
	
	public Unit spawn(int dataID, int level = 1, bool withProfile = false, bool withSceneObjects = true){
		Data targetData = Item.GetAll<Data>().Find(x => x.ID == dataID);
		if (targetData == null) {
			Debug.Log("Database EntityData Not Found!");
			return null;
		}

		return spawn(targetData as IUnitData, level, withProfile, withSceneObjects);
	}


	/**
	*	Deactivates all units
	*/
	public void stopAllUnits(){
		// Only Movers are touched: spells keep running, and units that are not Movers stay
		// enabled.
		foreach(Unit unit in units){
			Mover mover = unit as Mover;
			if(mover==null) continue;
			mover.changeAnim(Mover.anim.stay);
			if(unit as Spell){
				continue;
			}
			unit.enabled = false;
		}

		if(Static.instance.sManager.GetType() == typeof(ExploreSManager) ) {
			((ExploreSManager)Static.instance.sManager).hero.Stay();
		}
	}

	/**
	* Reactivates all units
	*/
	public void playAllUnits(){
		foreach(Unit unit in units){
			if(unit==null) continue;
			// Attackers on the Furniture team stay disabled.
			if(unit.GetType () == typeof(Attacker) || unit.GetType().IsSubclassOf(typeof(Attacker))) {
				if((unit as Attacker).team == UnitTeam.Furniture ){
					unit.enabled=false;
					continue;
				}
			}
			unit.enabled=true;
		}
	}
	public Unit spawn(IUnitData entData, int level = 1, bool withProfile = false, bool withSceneObjects = true){
		// Level 0 becomes 1, and level 5 with a max of 3 becomes 3, giving visual and maxHP index
		// 2.
		level = Mathf.Clamp(level,1,entData.getMaxLevel());
		int idx =  level-1;
		GameObject entityObject = Instantiate(entData.visual[idx]) as GameObject;
		entityObject.name = entityObject.name.Replace("(Clone)", string.Empty);
		
		Unit entityScript = AttachUnitScript(entityObject, entData);
		if(entityScript == null ){
			entityScript=entityObject.AddComponent<Unit>();
		}
		
		entityScript.data = entData;
		entityScript.idx = idx;
		if(entityScript as DamageDealer){
			(entityScript as DamageDealer).HP = (entData as UnitData).maxHP[idx];			
		}
		
		// Serialize runs after data, idx and HP are set, and before the unit is registered.
		entityScript.Serialize();
		
		units.Add(entityScript);
		
		if(withSceneObjects)
			AttachObjects(entityScript);
		if(withProfile)
			entityScript.saveProfile();

		return entityScript;
	}

	public virtual Unit spawn ( PUnit pData ) {
		Unit returnUnit = spawn (pData.id, pData.level);
		if(returnUnit!=null){
			returnUnit.pData = pData;
			// A null result from a missing ID is passed on without loading a profile.
			returnUnit.loadProfile ();
		}
		return returnUnit;
	}

	public virtual void kill(Unit ent){
		units.Remove(ent);
		Destroy(ent.gameObject);
	}

	public List<Unit> getAllUnits(){
		// Returns the live list, not a copy.
		return units;
	}

	public virtual Unit AttachUnitScript(GameObject entityObject, IUnitData entityData){
		// MeleeData or a subclass gets an Attacker; anything else gets null.
		if(entityData.GetType() == typeof(MeleeData) || entityData.GetType().IsSubclassOf(typeof(MeleeData))){
			return entityObject.AddComponent<Attacker>();
		}
		return null;
	}
	
	public virtual void AttachObjects(Unit unit){}
	
}
