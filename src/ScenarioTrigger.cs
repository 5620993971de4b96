using UnityEngine;
using System;

[Serializable]
public class ScenarioTrigger
{
    //type of condition
    public TriggerType type;

    //id of main button we await
    public GUIManager.TutorialButton button;

    /// <summary>
    /// Used only by buildingTap triggers.
    /// </summary>
    public ID buildingID;

	//object we watch for
	public GameObject target;
    //object, whose position we watch
    public GameObject main;
	//trigger param value
	public float trigValue;
    //if this trigger leads to death when everything done
    public bool sleeper;
}

//we need trigger base to do post-trigger cleaning
//and prevent damaging non-sleeper triggerers
public class TriggerBase : MonoBehaviour
{
    public bool sleeper;

    public delegate void TriggerEvent();

    /// <summary>
    /// Called on step change; sleepers survive so they can still fire later.
    /// </summary>
    public virtual void killTrigger()
    {
        if (!sleeper)
            Destroy(this);
    }
}
