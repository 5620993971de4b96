using UnityEngine;
using System;

/// <summary>
/// Lets Unity save and show these fields in the inspector.
/// </summary>
[Serializable]
public class SceneParam {
    public string sceneName;
    public string scenarioId;
    public bool firstTransitionZoomIn; // if true, this scene opening will zoom in. use false when exiting from a place - eg, returning from cave
    public bool win; // if true, this scene ends in a win. useful when completing a dungeon
    public bool ignoreScenario; // when in a given scene, you can only go from one place to the next. use true to avoid this. useful for debugging
    /// <summary>
    /// Defaults to true, unlike the other flags, which start false.
    /// </summary>
    public bool secondTransitionZoomIn = true; // if true, this scene ending will zoom in. 
}
