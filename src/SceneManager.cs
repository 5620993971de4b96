/*
 * Base for scene managers. Awake registers the manager and defaults the save key to the loaded
 * level's name. Start then loads a saved scenario under that key unless told to ignore it, and
 * otherwise applies defaults. Subclasses override ApplyScenario, ApplyDefault and SaveScenario.
 * SaveGame stores only a non-null result, replacing any earlier save under the key.
 */
using UnityEngine;

public class SceneManager : MonoBehaviour
{
    private Player Player;
    protected SceneParam param = new SceneParam();


    #region Event Mechanism

    virtual protected void Awake()
    {
        Static.instance.sManager = this;
        Player = Static.instance.Player;
        param.scenarioId = Application.loadedLevelName;
    }

    virtual protected void Start()
    {
        LoadGame();
    }

    void LoadGame()
    {
        if (!param.ignoreScenario && PPlayer.savedScenarios.ContainsKey(param.scenarioId))
        {
            ApplyScenario(PPlayer.savedScenarios[param.scenarioId]);
        }
        else
        {
            ApplyDefault();
        }
    }

    public void SetParam(SceneParam newParam)
    {
        // An empty scenarioId keeps the current key, while ignoreScenario and win are always
        // copied.
        if (!string.IsNullOrEmpty(newParam.scenarioId))
        {
            param.scenarioId = newParam.scenarioId;
        }
        param.ignoreScenario = newParam.ignoreScenario;
        param.win = newParam.win;
    }

    virtual protected void ApplyScenario(PScenario scenario)
    {

    }

    virtual protected void ApplyDefault()
    {
    }

    //called when loading new level, to save scenario
    virtual protected PScenario SaveScenario()
    {
        return null;
    }

    public void SaveGame()
    {
        PScenario scenario = SaveScenario();
        if (scenario != null)
        {
            PPlayer.savedScenarios[param.scenarioId] = scenario;
        }
    }
    #endregion
}
