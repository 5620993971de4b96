/*
 * Caches the unit manager and player on Awake and stores a selected barracks index through
 * SetSpawnProp. It clears the static onBarracksSpawn callback when destroyed, so no handler
 * outlives the object.
 */
using UnityEngine;

public class SpawnRect : MonoBehaviour
{

    private UnitManager uManager;
    private Player player;

    private int SelectedBarracs;

    public delegate void BarracksSpawn();
    public static BarracksSpawn onBarracksSpawn;

    public GameObject BoatArmy;
    public GameObject BoatHero;


    void Awake()
    {
        uManager = Static.instance.uManager;
        player = Static.instance.Player;
    }

    void OnTap(Vector3 coords)
    {

    }

    public void SetSpawnProp(int index)
    {
        SelectedBarracs = index;
    }

    void OnDestroy()
    {
        onBarracksSpawn = null;
    }
}
