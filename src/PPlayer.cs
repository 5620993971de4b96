using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's values: resources, tutorials done, story progress, saved scenes, unit and spell
/// levels. A starting profile (PlayerProfile.Apply) fills them when the game starts.
/// </summary>
public static class PPlayer
{
	public static Dictionary<ResourceType, int> resources = new Dictionary<ResourceType, int>();
	public static Dictionary<TutorialLines, bool> tutorialComplete = new Dictionary<TutorialLines, bool>();
	// Scene states by scenario id ("Explore_ep_level").
	public static Dictionary<string, PScenario> savedScenarios = new Dictionary<string, PScenario>();
	// Scenario id -> time (Production.currentTimestamp) until which it stays unlocked.
	public static Dictionary<string, double> scenariosUnlock = new Dictionary<string, double>();
	// Episode -> number of its levels completed.
	public static Dictionary<int, int> episodeProgress = new Dictionary<int, int>();

	// Levels of units and spells by ID; one not listed is at level 1.
	internal static Dictionary<int, int> levels = new Dictionary<int, int>();
	internal static DateTime firstVisit = DateTime.Now;

	public static int getLevel(int id)
	{
		int level;
		return levels.TryGetValue(id, out level) ? level : 1;
	}

	public static void setLevel(int id, int level)
	{
		levels[id] = level;
	}

	public static DateTime GetFirstVisitDate()
	{
		return firstVisit;
	}
}

/// <summary>
/// A starting profile (an asset; Player.defaultProfile names it): the player's items and the
/// starting values of PPlayer.
/// </summary>
public class PlayerProfile : ScriptableObject
{
	public List<PItem> items = new List<PItem>();
	public Dictionary<ResourceType, int> resources = new Dictionary<ResourceType, int>();
	public Dictionary<int, int> episodeProgress = new Dictionary<int, int>();
	public Dictionary<TutorialLines, bool> tutorialComplete = new Dictionary<TutorialLines, bool>();

	/// <summary>
	/// Makes this the player's profile: its items, copies of its values, nothing saved or
	/// researched yet.
	/// </summary>
	public void Apply()
	{
		PItem.all.Clear();
		PItem.all.AddRange(items);
		PPlayer.resources = new Dictionary<ResourceType, int>(resources);
		PPlayer.episodeProgress = new Dictionary<int, int>(episodeProgress);
		PPlayer.tutorialComplete = new Dictionary<TutorialLines, bool>(tutorialComplete);
		PPlayer.savedScenarios = new Dictionary<string, PScenario>();
		PPlayer.scenariosUnlock = new Dictionary<string, double>();
		PPlayer.levels = new Dictionary<int, int>();
		PPlayer.firstVisit = DateTime.Now;
	}
}
