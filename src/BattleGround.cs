/*
 * Caches the scene's unit manager in Start and keeps the prefab name last passed to SetSpawnProp.
 */
using UnityEngine;

public class BattleGround : MonoBehaviour {

    private UnitManager uManager;

    private string spawnPrefabName;


	// Use this for initialization
	void Start () {
        uManager = Static.instance.uManager;
	}
	
    void OnTap(Vector3 coords) { 
        
    }

    public void SetSpawnProp(string prefabName)
    {
        spawnPrefabName = prefabName;
    }

}
