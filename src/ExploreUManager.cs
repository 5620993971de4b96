/*
 * Existing Unit components are deserialized again; objects without one get ExploreBuilding for
 * building data, otherwise nothing.
 */
using UnityEngine;

public class ExploreUManager : UnitManager
{

	public override Unit AttachUnitScript(GameObject entObject, IUnitData entData){
		Unit script = entObject.GetComponent<Unit>();
		if(script==null){
			if(entData as BuildingData){
				script=entObject.AddComponent<ExploreBuilding>();
			}
		} else {
			script.Deserialize();
		}
		return script;
	}
}
