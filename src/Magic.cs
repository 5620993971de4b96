/*
 * Runs a one-shot area effect when the object starts: Start caches the battle unit manager and the
 * transform, then calls Bang once. bangRange is the radius Bang compares building distances
 * against.
 */
using System.Collections.Generic;
using UnityEngine;

public class Magic : MonoBehaviour
{
    public UnitRole role;

    private Transform trans;
    private Vector3 direction;
    private BattleUManager uManager;

    public float bangRange = 1.5f;
    public float damage = 50.0f;

    void Start()
    {
        uManager = Static.instance.uManager as BattleUManager;
        trans = transform;
        Bang();
    }
    void Bang()
    {

        List<GameObject> enemyBuildings = null;
        if (enemyBuildings.Count > 0)
        {
            float distance = bangRange;
            foreach (GameObject building in enemyBuildings)
			{
				if(Vector3.Distance(trans.position, building.transform.position) <= bangRange)
                    building.GetComponent<DamageDealer>().Invoke("TakeDamage", 40, 0.3f);
			}
        }
    }
}
