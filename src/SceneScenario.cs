/*
 * Runs a scripted scene as an ordered list of step ids, with the steps themselves kept in separate
 * lists of talks, actions, focus and tutorial steps. loadScene replays earlier performOnLoad
 * actions and passes the chosen step to init, which arms that step's triggers or plays it at once.
 * A finished step reports back through stepEnded, which moves to the next id or, after the last
 * one, ends the scene, the battle or the subscene. clearTriggers and running coroutines belong to
 * the current step and are torn down on each step change and in forceEnd.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum CinematicAction { spawn = 0,  walk, jump, turn, attack, face, die, hide};
public enum TriggerType { click = 0, unitPos, unitHP, objectUse, timeSkip,
    faceButton, buildingTap, buildingBuild, unitDead};

public class SceneScenario : MonoBehaviour
{
    /// <summary>
    /// A side script stays out of Static.instance.sScenario and, at its end, fires subsceneEnd
    /// instead of ending the scene.
    /// </summary>
    public bool sideScript;

    public string dialogPrefix;

    /// <summary>
    /// When set, finishing the last step of a main scenario ends the battle or exploration scene.
    /// </summary>
    public bool endScene;

    public bool nonStop;

    [HideInInspector]
    public List<SceneTalk> talks = new List<SceneTalk>();
    [HideInInspector]
    public List<TutorialStep> tutor = new List<TutorialStep>();
    [HideInInspector]
    public List<SceneAction> acts = new List<SceneAction>();
    [HideInInspector]
    public List<SceneFocus> focus = new List<SceneFocus>();
    /// <summary>
    /// Steps run in the order their ids appear here, and getByID rejects any id missing from this
    /// list.
    /// </summary>
    [HideInInspector]
    public List<int> ids = new List<int>();

    /// <summary>
    /// In a side script with a tutorial line, reaching this step marks that tutorial complete.
    /// </summary>
    public int mainStep = -1;

    [HideInInspector]
    public TutorialLines ttrLine = TutorialLines.none;

    /// <summary>
    /// -256 before any step, a step id while running, and int.MaxValue once a main scenario without
    /// endScene has finished.
    /// </summary>
    public int currentStep = -256;

    public delegate void TriggerEvent();
    /// <summary>
    /// Collects killTrigger of each distance and damage trigger armed for the current step; init
    /// and forceEnd invoke it and then drop it.
    /// </summary>
    public TriggerEvent clearTriggers;
    public TriggerEvent subsceneEnd;

    //Awake is called immediately
    void Awake()
    {
        //thats how we declare that we play a side script!
        if (sideScript) return;

        // Destroys only the old SceneScenario component, not its game object.
        if (Static.instance.sScenario != null && Static.instance.sScenario != this)
        {
            Destroy(Static.instance.sScenario);
        }
        Static.instance.sScenario = this;
    }

    //choose one you need
    public SceneBasic getByID(int id, System.Type type = null)
    {
        // Searches talks, actions, focus and tutorial steps in that order, limited to one list
        // when type is given, and returns the first step with the id, so a duplicate id in a later
        // list is never reached.
        if (!ids.Contains(id)) return null;
        if (type == null || type == typeof(SceneTalk))
        {
            foreach (SceneTalk step in talks)
            {
                if (step.id == id) return step;
            }
        }
        if (type == null || type == typeof(SceneAction))
        {
            foreach (SceneAction step in acts)
            {
                if (step.id == id) return step;
            }
        }
        if (type == null || type == typeof(SceneFocus))
        {
            foreach (SceneFocus step in focus)
            {
                if (step.id == id) return step;
            }
        }
        if (type == null || type == typeof(TutorialStep))
        {
            foreach (TutorialStep step in tutor)
            {
                if (step.id == id) return step;
            }
        }

        return null;
    }

    public int getID
    {
        get {
            // Next free id is one past the largest: ids {0, 2, 5} give 6; maxID starts at 0, so
            // {-3} gives 1.
            if (ids.Count == 0)
                return 0;
            int maxID = 0;
            foreach (int item in ids)
            {
                if (item > maxID) maxID = item;
            }
            return maxID+1;
        }
    }

    public void stepEnded(int finID)
    {
        // Ignores reports from steps that are not current, such as actions replayed on load.
        if (finID != currentStep)
        {
            return;
        }
        // The scan stops at the last index: with ids [4, 7, 9], finishing 7 gives idx 1 and inits
        // step 9, while finishing 9 leaves idx 2 and falls through to the end-of-scene branches.
        int idx = 0;

        //Find index of object on current step
        while (idx < ids.Count - 1 && ids[idx] != finID) idx++;

        //if we found object with id and it is not final
        if (idx < ids.Count - 1 && ids[idx] == finID)
        {
            init(getByID(ids[idx + 1]));
        }
        else if (!sideScript)
        {
            // End of a main scenario: the dialog is hidden unless the combat tutorial is complete.
            if (!Player.combatTutorialComplete) GUIManager.instance.HideDialogMenu();
            if (endScene)
            {
                GUIManager.TurnOffLastHighlight();
                if (Static.instance.sManager.GetType() == typeof(BattleSManager))
                {
                    (Static.instance.sManager as BattleSManager).BattleFinal(true);
                }
                else if (Static.instance.sManager.GetType() == typeof(ExploreSManager))
                {
                    (Static.instance.sManager as ExploreSManager).EndScene();
                }
            } 
            else
            {
                // Marks the scenario finished, so forceEnd returns early and later stepEnded calls
                // are ignored.
                currentStep = int.MaxValue;
            }
        } 
        else if (subsceneEnd != null)
        {
            // End of a side script: the defense tutorial line loads DefenseScene without calling
            // back; other lines are marked complete before subscribers run.
            if (ttrLine == TutorialLines.defTutor)
            {
                SceneParam prm = new SceneParam();
                prm.sceneName = "DefenseScene";
                Static.instance.LoadScene(prm);
            }
            else
            {
                PPlayer.tutorialComplete[ttrLine] = true;
                subsceneEnd.Invoke();
            }
        }
    }

    public void loadScene()
    {
        // Resumes from currentStep; with the initial -256 it starts from the first step.
        loadScene(currentStep);
    }

    public void loadScene(int id)
    {
        try
        {
            // Touching gameObject on a destroyed component throws, so the catch drops an instance
            // left in Static.instance by an unloaded scene.
            var x = gameObject == null;
        }
        //if the object was cleaned
        catch
        {
            Debug.LogError("Static.instance was not properly cleaned during scene reload! Collecting garbage.");
            if (Static.instance.sScenario == this) Static.instance.sScenario = null;
            Destroy(this);
            return;
        }
        //do nothing if there is no steps
        if (ids.Count == 0) return;
        //if we need to start with the first step
        if (id < 0) id = ids[0];
        //iterate through every step id
        else
            for (int i = 0; i < ids.Count && id != ids[i]; i++)
            { 
                //find action object with corresponded id
                SceneAction action = getByID(ids[i], typeof(SceneAction)) as SceneAction;
                //and run it if it needs performing on load
                if (action != null && action.performOnLoad)
                {
                    // For a later start id, each performOnLoad action before it in ids order is
                    // replayed, e.g. ids [1, 3, 6] with id 6 replays actions 1 and 3; an id not in
                    // ids replays them all, and init then gets null and returns.
                    action.parent = this;
                    action.play();
                }
            }
        init(getByID(id));
    }

    //Init state of scene step
    public void init(SceneBasic step)
    {
        //if the object was cleaned
        try
        {
            // An inactive scenario object arms nothing and leaves currentStep as it was.
            if (step == null || !gameObject.activeInHierarchy) return;
        }
        catch
        {
            Debug.LogError("Static.instance was not properly cleaned during scene reload! Collecting garbage.");
            if (Static.instance.sScenario == this) Static.instance.sScenario = null;
            Destroy(this);
            return;
        }
        //associate it with current script
        step.parent = this;
        //set current id
        currentStep = step.id;
        //if we are in side script
        //we need to set active tutorial flag to completed
        if (sideScript && ttrLine != TutorialLines.none && mainStep == currentStep)
        {
            PPlayer.tutorialComplete[ttrLine] = true;
        }
        //clear triggers from previous step
        if (clearTriggers != null) clearTriggers.Invoke();
        // The previous step's distance and damage triggers are killed before new ones are armed;
        // sleeper triggers survive, since their killTrigger does not destroy them.
        clearTriggers = null;

        // Also cancels a pending timeSkip delay from the previous step.
        StopAllCoroutines();
        //if object has no triggers - just run it
        if (step.triggers.Count == 0)
        {
            step.play();
            return;
        }
        //create triggers for step
        for (int i = 0; i < step.triggers.Count; i++)
        {
            //if step is base text, attach play method to end dialog trigger
            if (step.triggers[i].type == TriggerType.click)
            {
                // click: the step plays on the next tap on the dialog.
                GUIManager.instance.SetDialogTapListener(step.play);
                continue;
            }
            if (step.triggers[i].type == TriggerType.unitPos)
            {
                // unitPos: the trigger sits on target and measures its distance to main, firing at
                // trigValue units or less.
                DistanceTrigger trg = step.triggers[i].target.AddComponent<DistanceTrigger>();
                trg.distance = step.triggers[i].trigValue;
                trg.walker = step.triggers[i].main.transform;
                trg.walkerInRadius += new TriggerBase.TriggerEvent(step.play);
                trg.sleeper = step.triggers[i].sleeper;
                clearTriggers += new TriggerEvent(trg.killTrigger);
                continue;
            }
            if (step.triggers[i].type == TriggerType.unitHP)
            {
                // unitHP: trigValue is a percent that the damage trigger checks against the
                // target's HP on each onHpChanged event.
                DamageTrigger trg = step.triggers[i].target.AddComponent<DamageTrigger>();
                trg.HPPercent = step.triggers[i].trigValue;
                trg.damagedEnough += new TriggerBase.TriggerEvent(step.play);
                trg.sleeper = step.triggers[i].sleeper;
                clearTriggers += new TriggerEvent(trg.killTrigger);
                step.triggers[i].target.GetComponent<DamageDealer>().onHpChanged += new DamageDealer.DamageDealerEventHandler(trg.tryTrigger);
                continue;
            }
            if (step.triggers[i].type == TriggerType.objectUse)
            {
                // objectUse: a Loot already looted or an Altar already on plays the step at once;
                // otherwise their tap events play it. A target with neither arms nothing.
                Loot loot = step.triggers[i].target.GetComponent<Loot>();
                if (loot != null)
                {
                    //if it is already looted, then play instantly
                    if (loot.isLooted)
                    {
                        step.play();
                        continue;
                    }
                    //if it is not yet looted, attach play to tap
                    loot.tapped += new Loot.TapHandler(step.play);
                    continue;
                }
                Altar altar = step.triggers[i].target.GetComponent<Altar>();
                if (altar != null)
                {
                    if (altar.state == AltarState.on)
                    {
                        step.play();
                        continue;
                    }
                    altar.tapped += new Altar.TapHandler(step.play);
                    continue;
                }
            }
            if (step.triggers[i].type == TriggerType.timeSkip)
            {
                StartCoroutine(delayInit(step.triggers[i].trigValue, step));
                // break, not continue: any triggers listed after a timeSkip are not armed.
                break;
            }
            if (step.triggers[i].type == TriggerType.faceButton)
            {
                GUIManager.ButtonToggleHighlight(step.triggers[i].button, step.play);
                continue;
            }
            if (step.triggers[i].type == TriggerType.buildingTap)
            {
                GUIManager.BuildingToggleHighlight(step.triggers[i].buildingID, step.play);
                continue;
            }
            if (step.triggers[i].type == TriggerType.buildingBuild)
            {
                // Subscribes to a static event, so any completed building upgrade plays the step.
                Production.onBuildingUpgradeDone += new Production.BuildingEventHandler(step.play);
                continue;
            }
        }
    }

    /// <summary>
    /// Undoes the current step's triggers, its distance and damage triggers and a pending timeSkip
    /// delay, and jumps straight to the last step.
    /// </summary>
    public void forceEnd()
    {
        if (currentStep == int.MaxValue) return;
        getByID(currentStep).undoTriggers();
        if (clearTriggers != null) clearTriggers.Invoke();
        clearTriggers = null;
        StopAllCoroutines();
        currentStep = ids[ids.Count - 1];
        // The last step gets its parent set as init would set it, then plays without arming its
        // triggers.
        getByID(currentStep).parent = this;
        getByID(currentStep).play();
    }

    //delayed init
    private IEnumerator delayInit(float delay, SceneBasic step)
    {
        // WaitForSeconds counts scaled game time; StopAllCoroutines in init or forceEnd cancels
        // this before play.
        yield return new WaitForSeconds(delay);
        step.play();
        yield break;
    }
}
