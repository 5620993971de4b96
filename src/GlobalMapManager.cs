using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The story: its episodes, each a map of levels (path nodes). Lives on the Static object.
/// </summary>
public class GlobalMapManager : MonoBehaviour
{
	public List<Episode> episodes = new List<Episode>();
	// Story point (episode, level) from which levels must be unlocked and random maps appear.
	public Vector2 randomMapLock;
}

[Serializable]
public class Episode
{
	// Localization key of the title.
	public string name;
	public List<PathNode> pathNodes = new List<PathNode>();
	public string randomSceneName;
	// Map shown in the episode window (IslandIcon per level).
	public GameObject mapPrefab;
}

/// <summary>
/// One level of an episode: its token price and its scene.
/// </summary>
[Serializable]
public class PathNode
{
	public int navPrice;
	public string sceneName;
}
