/*
 * Runs an exploration map: it sets the hero, builds or restores the map, and routes map events to
 * scene changes. Restored state is keyed by episode and level through getScenID. It is rebuilt
 * from the saved seed so map objects match the saved lists by index. A battle's openBattle event
 * saves and loads a battle scene, the main objective's tapped event ends the level, and goHome
 * returns to the city. HideScene and ShowScene park and restore this object together with its hero
 * mover.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ExploreSManager : SceneManager
{
    public MapManager map;
    public Hero champion, enchantress;
    public UnityEngine.Transform mainHeroMarker;
    public string NextSceneName;
    [NonSerialized]
	public Hero hero;

    GameCamera mainCamera;
    Player player;
    GUIDispatcher GUID;    
    public static int currentEpisode = 0;
    public static int currentLevel = 0;

    ExploreUManager uManager;    
    HeroMover mover;

    public static string getScenID(Vector2 e)
    {
        return getScenID((int)e.x, (int)e.y);
    }

    public static string getScenID(int ep, int st)
    {
        // Builds the key for saved and unlocked scenarios; for example, episode 1, level 2 gives
        // Explore_1_2.
        return "Explore_" + ep + "_" + st;
    }

    protected override void Start()
    {
        hero = champion;
		// Without an enchantress the champion keeps whatever sidekick it already had.
		if(enchantress != null)
        	champion.sidekick = enchantress;
        mainHeroMarker.parent = hero.transform;
        mainHeroMarker.localPosition = Vector3.zero;
        // Set before base.Start, replacing the level name Awake stored, so LoadGame looks up the
        // save for this episode and level.
        this.param.scenarioId = ExploreSManager.getScenID(currentEpisode, currentLevel);

        base.Start();

        mainCamera = Static.instance.MainCamera;
        player = Static.instance.Player;
        uManager = Static.instance.uManager as ExploreUManager;


        this.mover = mainCamera.gameObject.AddComponent<HeroMover>();
        this.mover.hero = this.hero;
        GUIManager.instance.ShowExploreMenu();
		player.spawnedBarracks = 0;
        StartGame();
    }

    protected override void ApplyDefault()
    {
        base.ApplyDefault();

        // Seeds from the current time, so a fresh generated map differs each time it is built.
        map.init((int)DateTime.Now.Ticks, Player.lastCompleteMap);

        Static.instance.InitNav(-1, -1);
        for (int i = 0; i < map.battles.Length; i++)
        {
            map.battles[i].openBattle += OpenBattle;
            map.battles[i].ID = i;
        }

        if (map.mainObjective != null)
            map.mainObjective.tapped += EndScene;

        // Road 0 without an altar is set off so initStates hides its tiles; tryActivateRoad below
        // then raises it with the rise animation.
        if (map.roads.Length > 0 && map.roads[0].altar == null) //theres no initial road, need to play it
        {
            map.roads[0].state = AltarState.off;
        }

        Static.instance.Player.lastBattleID = -1;
        map.initStates();

        if (map.roads.Length > 0 && map.roads[0].altar == null) //theres no initial road, need to play it
        {
            map.tryActivateRoad(0);
        }
    }

    protected override void ApplyScenario(PScenario scenario)
    {
        if (scenario.GetType() != typeof(PExploreScenario)) return;

        PExploreScenario saved = scenario as PExploreScenario;
        // Regenerates from the saved seed and generation point, so battles, roads, loot and
        // bridges come back in the same order as the saved lists.
        map.init(saved.seed, new Vector2(saved.genEp, saved.genStep));
        Static.instance.InitNav(-1, -1);
        hero.transform.position = saved.playerPos;
		if(hero.sidekick != null)
        	hero.sidekick.transform.position = saved.sidekickPos;
		if(Static.instance.sScenario != null)
        	Static.instance.sScenario.currentStep = saved.sceneStep;
        if (map.mainObjective != null)
            map.mainObjective.tapped += EndScene;

        // Each loop stops at the shorter of the map list and the saved list, and extra entries on
        // either side are left as they are.
        for (int i = 0; i < map.battles.Length && i < saved.enemies.Count; i++)
        {
            map.battles[i].isLooted = saved.enemies[i];            
        }

        for (int i = 0; i < map.roads.Length && i < saved.roads.Count; i++)
        {
            map.roads[i].state = saved.roads[i];
        }

        for (int i = 0; i < map.loot.Count && i < saved.looted.Count; i++)
        {
            map.loot[i].isLooted = saved.looted[i];            
        }

        for (int i = 0; i < map.buildable.Count && i < saved.buildings.Count; i++)
        {
            map.buildable[i].isBuilt = saved.buildings[i];
        }

        Static.instance.Player.lastBattleID = -1;

        // Once the main objective is looted, battles are left unwired and initStates is skipped.
        if(map.mainObjective!= null && map.mainObjective.isLooted)
            return;

        for (int i = 0; i < map.battles.Length; i++)
        {
            map.battles[i].openBattle += OpenBattle;
            map.battles[i].ID = i;
        }
        map.initStates();
    }

    protected override PScenario SaveScenario()
    {
        PExploreScenario saved = new PExploreScenario();

        saved.playerPos = hero.transform.position;
		if(hero.sidekick != null)
        	saved.sidekickPos = hero.sidekick.transform.position;
		if(Static.instance.sScenario != null)
        	saved.sceneStep = Static.instance.sScenario.currentStep;
		if(Static.instance.sScenario != null)
        	saved.sceneStep = Static.instance.sScenario.currentStep;
        // Written in the same index order that ApplyScenario reads back.
        for (int i = 0; i < map.battles.Length; i++)
        {
            saved.enemies.Add(map.battles[i].isLooted);
        }

        for (int i = 0; i < map.roads.Length; i++)
        {
            saved.roads.Add(map.roads[i].state);
        }

        for (int i = 0; i < map.loot.Count; i++)
        {
            saved.looted.Add(map.loot[i].isLooted);
        }

        for (int i = 0; i < map.buildable.Count; i++)
        {
            saved.buildings.Add(map.buildable[i].isBuilt);
        }

        saved.seed = map.seed;
        saved.genEp = (int)map.openedAt.x;
        saved.genStep = (int)map.openedAt.y;

        return saved;
    }

    void StartGame()
    {
		if(Static.instance.sScenario != null)
        	Static.instance.sScenario.loadScene(Static.instance.sScenario.currentStep);
        foreach (BorderClouds bc in GetComponentsInChildren<BorderClouds>())
        {
            bc.init();
        }
    }

    void OpenBattle(SceneParam param = null)
    {
        if (param == null)
        {
            param = new SceneParam();
            param.sceneName = "BattleNextGen";
        }
        // Saves before leaving, so this map is restored from its scenario on return.
        SaveGame();
        Static.instance.LoadScene(param);
    }
	
	public void goHome(){
		if(!Player.combatTutorialComplete)
			return;
		SaveGame();
        ExploreSManager.currentEpisode = 0;
        ExploreSManager.currentLevel = 0;
        BattleSManager.finalBattle = false;
		param = new SceneParam();
        param.sceneName = "NewCity";
        Static.instance.LoadScene(param);
	}


    public void EndScene()
    {
        // Only hand-made maps grant progress for the current episode and level.
        if(map.handMade)
            Player.GainProgress(ExploreSManager.currentEpisode, ExploreSManager.currentLevel);
        string id = getScenID(ExploreSManager.currentEpisode, ExploreSManager.currentLevel);
        // Dropping the save and unlock entries makes this level start from its default state next
        // time.
        PPlayer.savedScenarios.Remove(id);
        PPlayer.scenariosUnlock.Remove(id);
        SceneParam slevel = new SceneParam();        
        slevel.sceneName = NextSceneName;
        Static.instance.LoadScene(slevel);
    }

    public void HideScene()
    {
        mover.enabled = false;
        // Parked under the Static instance while inactive; ShowScene unparents and reactivates it.
        transform.parent = Static.instance.transform;
        gameObject.SetActive(false);
    }

    public void ShowScene()
    {
        mover.enabled = true;
        transform.parent = null;
        gameObject.SetActive(true);
    }

    void OnDestroy()
    {
        UnityEngine.Object.Destroy(mover);
    }
}
