/*
 * A battle marker on the explore map that reuses Loot for its defeated state. Tapping it records
 * its ID as the player's last battle and flags a final battle when it is the map's main objective.
 * It then centers the camera 2 units above itself and invokes openBattle with scene parameters for
 * levelName, or with null when levelName is empty. doOpen swaps the active look for the defeated
 * one.
 */
using UnityEngine;

/// <summary>
/// Представляет карточку боя на карте
/// </summary>
public class MapEnemy : Loot
{
    public int ID =-1;

    public OpenBattle openBattle;
    public delegate void OpenBattle(SceneParam paramseters);

    public string levelName;

    public GameObject activeState;
    public GameObject defeatedState;

    protected override void OnTap(Vector3 point)
    {
        Static.instance.Player.lastBattleID = ID;
                
        if (Static.instance.sManager as ExploreSManager != null)
        {
            var expSMan = Static.instance.sManager as ExploreSManager;
            BattleSManager.finalBattle = 
                expSMan.map.mainObjective != null && expSMan.map.mainObjective == this;
        }
        else BattleSManager.finalBattle = false;

        GameCamera.instance.Show(transform.position + new Vector3(0f, 2f), null);
        if (!string.IsNullOrEmpty(levelName))
        {
            SceneParam sp = new SceneParam();
            sp.sceneName = levelName;
            sp.firstTransitionZoomIn = true;
            sp.secondTransitionZoomIn = true;
            openBattle(sp);
        }
        else
        {
            openBattle(null);            
        }
    }

    public override void doOpen()
    {
        base.doOpen();
        activeState.SetActive(false);
        defeatedState.SetActive(true);
    }
}
