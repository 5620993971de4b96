/*
 * Runs a battle scene: it builds the optional generated map, loads saved or default state, then
 * wires GUI and unit events and waits for the attack confirmation. Confirming starts a 180-second
 * timer that ends in defeat, while the unit manager's OnAllDie event ends the battle early with
 * the result it passes. BattleFinal stops units and coroutines, then shows the final menu after
 * 2.5 seconds. Confirming that menu runs Victory or Defeat, and each of them commits casualties
 * and loads the next scene. Pausing pushes the shared end time later so the reported time left
 * holds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using Pathfinding.Util;

public class BattleSManager : SceneManager
{
    /// <summary>
    /// Victory reads this to return to the city instead of flagging a win, and both Victory and
    /// Defeat clear it after use.
    /// </summary>
    public static bool finalBattle = false;

	protected TileHandler handler;
    protected GameCamera mainCamera;
    protected Player player;
    protected GUIDispatcher GUID;
    protected BattleUManager uManager;
    bool confirmWait = false;
    public Spawner spawner;

    /// <summary>
    /// This is static so combatTimeLeft can be read without an instance. It is set when the timer
    /// starts and pushed later while paused.
    /// </summary>
    protected static double combatEndTime;

    protected override void Start()
    {
		// Generation runs before base.Start, so any saved or default state is applied after the
		// map exists.
		if(GetComponent<CombatGenerator>() != null){
			GetComponent<CombatGenerator>().generateMap();
		}

        base.Start();

        Static.instance.InitNav(-1, -1);

        mainCamera = Static.instance.MainCamera;
        player = Static.instance.Player;
        uManager = Static.instance.uManager as BattleUManager;

        spawner = mainCamera.gameObject.AddComponent<Spawner>();

        // Adds a thin collider, g.size.x by g.size.y and 0.1 high, centred on the whole grid
        // graph.
        BoxCollider spawnCol = gameObject.AddComponent<BoxCollider>();
        Pathfinding.GridGraph g = AstarPath.active.astarData.gridGraph;
        spawnCol.center = g.center;
        spawnCol.size = new Vector3(g.size.x, .1f, g.size.y);

		uManager.stopAllUnits();

        uManager.OnAllDie += BattleFinal;
        GUIManager.instance.onCombatCast += spawner.SetSpawnProp;
        GUIManager.instance.onAttackConfirm += uManager.playAllUnits;
		if(Static.instance.sScenario != null)
			GUIManager.instance.onAttackConfirm += Static.instance.sScenario.loadScene;
        StartGame();
    }
    public virtual void BattleFinal(bool victory)
    {
		uManager.stopAllUnits();
		
		GameCamera.SetCameraShake(0, false, 0);
        if (victory)
        {
            Static.instance.Player.ApplyVictory();
            SaveGame();
            GUIManager.instance.onBattleFinalConfirm = Victory;
        }
        else
        {
            GUIManager.instance.onBattleFinalConfirm = Defeat;
        }

        // Cancels the duration timer, so a battle already decided cannot also report defeat when
        // the 180 seconds run out; it ends any pause routine too.
        StopAllCoroutines();

        StartCoroutine(ShowCombatGUIDelayed(victory));

    }

    IEnumerator ShowCombatGUIDelayed(bool victory)
    {
	yield return new WaitForSeconds(2.5f);
        GUIManager.instance.ShowCombatFinalMenu(victory);
    }

    protected virtual void Victory()
    {
        confirmWait = false;

        if (uManager == null)
        {
            uManager = (BattleUManager)Static.instance.uManager;
        }

        uManager.CommitCasualties();
        this.param = new SceneParam();
		if(finalBattle){
			param.sceneName = "NewCity";
		}
		else
        	this.param.win = true;
        finalBattle = false;
        Static.instance.LoadScene(param);
    }

    protected virtual void Defeat()
    {
        confirmWait = false;

        uManager.CommitCasualties();

        this.param = new SceneParam();
		this.param.sceneName = "NewCity";
        finalBattle = false;
        // The guard that won stays unbeaten: a later victory (a town defence) is not its.
        Static.instance.Player.lastBattleID = -1;
        Static.instance.LoadScene(param);
    }

    public static double combatTimeLeft
    {
        get { return combatEndTime - Production.currentTimestamp; }
    }

    protected bool pauseRoutineDone = true;

    protected virtual void StartGame()
    {
        GUIManager.instance.onAttackConfirm += OnAttackConfirm;
        GUIManager.instance.ShowCombatMenu(false);
    }
    public void PauseCombat()
    {
        // Only one pause routine runs at a time, so repeated calls while paused do nothing.
        if(pauseRoutineDone)
            StartCoroutine(PauseCombatRoutine());
    }

    public void ResumeCombat()
    {
        pauseRoutineDone = true;
    }

    protected IEnumerator PauseCombatRoutine()
    {
        pauseRoutineDone = false;

        while (!pauseRoutineDone)
        {
            // Each paused frame moves the end time later by that frame's duration, offsetting the
            // time spent paused in combatTimeLeft.
            combatEndTime += Time.deltaTime;
            yield return null;
        }
    }

    protected virtual void OnAttackConfirm()
    {
        // Unsubscribes itself so the timer starts only on the first confirmation.
        GUIManager.instance.onAttackConfirm -= OnAttackConfirm;
        StartCoroutine(CombatDurationRoutine(180));
    }

    protected IEnumerator CombatDurationRoutine(float duration)
    {
        combatEndTime = Production.currentTimestamp + duration;
        yield return new WaitForSeconds(duration);
        BattleFinal(false);
    }

    protected void OnDestroy()
    {
        GUIManager.instance.onAttackConfirm -= OnAttackConfirm;
        Destroy(spawner);

        GUIManager.instance.onCombatCast -= spawner.SetSpawnProp;
        GUIManager.instance.onAttackConfirm -= uManager.playAllUnits;
    }
}
