/*
 * Holds the player's resource counts, unit grades and spell slots, plus static helpers that read
 * PPlayer.episodeProgress, which maps an episode number to a level count. Awake seeds six resource
 * types at zero, six spell entries at -1 and four unit grades at 1. The progress helpers compare
 * (episode, level) pairs stored in Vector2 x and y. ApplyVictory uses GainProgress to advance
 * progress after a final battle, and otherwise marks one enemy of the saved scenario as beaten.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is just a shortcut to all the player's infrastructures like labs, buildings, etc.
/// </summary>
public class Player : MonoBehaviour {
	[System.NonSerialized] public Vector2 unlockWait; //EpSc
	
	public PLab labs;
	public PMageTower mageTowers;
	public PCastle castles;
	public SpellDataOLD spellTypes;
	
	public string defaultProfile;
	
	public string lastExploreScene = "NewCity";
	public int lastBattleID = -1;
	
	public int spawnedBarracks = 0;
	
	public Dictionary<ResourceType, int> resources = new Dictionary<ResourceType, int>();
	
	//people unlocked, not necessarily recruitable
	public Dictionary<ID, int> unitGrades = new Dictionary<ID, int>();
	public int[] availableSpells = new int[6];

	void Awake() {
		resources.Add(ResourceType.Wood, 0);
		resources.Add(ResourceType.Stone, 0);
		resources.Add(ResourceType.Iron, 0);
		resources.Add(ResourceType.Gold, 0);
		resources.Add(ResourceType.Gem, 0);
		resources.Add(ResourceType.Token, 0);
		
		availableSpells[0] = -1;
		availableSpells[1] = -1;
		availableSpells[2] = -1;
		availableSpells[3] = -1;
		availableSpells[4] = -1;
		availableSpells[5] = -1;

		unitGrades[ID.Swordman] = 1;
		unitGrades[ID.Crossbow] = 1;
		unitGrades[ID.Ironclad] = 1;
		unitGrades[ID.Mage] = 1;
	}
	
	public static bool SpellIsAvailable(CitySpellData spell) {
		return spell.levelReq[0] <= Production.mageTower.level;
	}
	
	
	public static bool checkProgress(Vector2 ep) {
		int x = (int)ep.x;
		
		// True only when the episode has an entry whose count is at least ep.y: with {2:3}, (2,3)
		// passes, (2,4) fails and (5,0) fails for lack of a key.
		return PPlayer.episodeProgress.ContainsKey(x) && !(PPlayer.episodeProgress[x] < (int)ep.y);
	}


	/// <summary>
	/// Compares episode first, then level: prog (3,0) meets ep (2,5), while prog (2,4) does not.
	/// </summary>
	public static bool checkProgress(Vector2 ep, Vector2 prog) {
		//x = ep, y = lvl
		return prog.x > ep.x || (prog.x == ep.x && prog.y >= ep.y);
	}
	
	public static bool combatTutorialComplete {
		get {
			return PPlayer.episodeProgress[0] != 0;
		}
	}
	
	public static Vector2 lastCompleteMap {
		get {
			Vector2 lastComplete = Vector2.zero;
			foreach (KeyValuePair<int, int> pair in PPlayer.episodeProgress) {
				// Keeps the highest episode with a nonzero count, so iteration order does not
				// matter: {0:5, 1:2, 2:0} gives (1,2). If no episode has a nonzero count, the
				// result stays (0,0).
				if (pair.Key >= (int)lastComplete.x && pair.Value > 0) {
					lastComplete = new Vector2(pair.Key, pair.Value);
				}
			}
	
			return lastComplete;
		}
	}
	
	public static int unlockedEpisode {
		get {
			Vector2 lastComplete = lastCompleteMap;

			int unlocked = (int)lastComplete.x;

			// Once the count reaches the episode's pathNodes count, the next episode counts as
			// unlocked: (1,4) with four nodes gives 2.
			if ((int)lastComplete.y >= Static.instance.story.episodes [unlocked].pathNodes.Count) {
				unlocked++;
			}
			
			return unlocked;
		}
	}
	
	public bool HasThisSpell(int spellID) {
		for (int i  = 0; i < Production.mageTower.availableSpells.Length; i++) {
			if (spellID == Production.mageTower.availableSpells[i])
				return true;
		}
		return false;
	}

	public int spellSlots {
		get {
			int count = 0;

			if (Production.mageTower != null) {
				MageTowerData mTdata = Item.GetAll<MageTowerData>()[0];

				for (int i = 0; i < mTdata.numSlots.Count; i++) {
					// numSlots holds tower-level thresholds, and each one met adds a slot:
					// thresholds [1,3,5] at level 4 give 2.
					if (Production.mageTower.level >= mTdata.numSlots[i])
						count ++;
				}
			}

			return count;
		}
	}

	public int availableSpellsCount {
		get {
			int count = 0;

			if (Production.mageTower != null) {
				// Only the first spellSlots entries are checked, and only positive IDs count.
				for (int i = 0; i < spellSlots; i ++) {
					if (Production.mageTower.availableSpells [i] > 0)
						count ++;
				}
			}
			return count;
		}
	}

	public int availableHeroesCount {
		get {
			return PItem.GetAll<PHeroCamp>().Count;
		}
	}
	
	
	public static void GainProgress(int currentEpisode, int currentLevel) {
		// Advances only when the finished level is at least the stored count, so a replay doesn't
		// raise it: count 3 with level 3 gives 4, with level 1 stays 3.
		if (currentLevel >= PPlayer.episodeProgress[currentEpisode])
			PPlayer.episodeProgress[currentEpisode] ++;
	}
	
	public void unlockEpisode() {
		// A negative y picks the shorter 1800 wait instead of 7200, added to the current
		// timestamp.
		if (unlockWait.y >= 0f) { //normal episode
			PPlayer.scenariosUnlock[ExploreSManager.getScenID(unlockWait)] = Production.currentTimestamp + 7200.0; //normal
		}
		else {
			PPlayer.scenariosUnlock[ExploreSManager.getScenID(unlockWait)] = Production.currentTimestamp + 1800.0; //arcfiend
		}
		
		
		GUIManager.instance.ShowEpisodeMap();
		unlockWait = Vector2.zero;
	}
	
	public void ApplyVictory() {
		string scenID = ExploreSManager.getScenID(ExploreSManager.currentEpisode, ExploreSManager.currentLevel);
		
		// Stops unless a battle ID is set and the scenario is saved as a PExploreScenario.
		if (lastBattleID < 0 || !PPlayer.savedScenarios.ContainsKey(scenID) || !(PPlayer.savedScenarios[scenID] is PExploreScenario)) return;
		
		if (BattleSManager.finalBattle) {
			// Progress is only gained for non-negative levels, but the saved scenario and its
			// unlock time are removed either way.
			if (ExploreSManager.currentLevel >= 0) {
				GainProgress(ExploreSManager.currentEpisode, ExploreSManager.currentLevel);
			}
				
			PPlayer.savedScenarios.Remove(scenID);
			PPlayer.scenariosUnlock.Remove(scenID);
		}
		else {
			PExploreScenario scen = PPlayer.savedScenarios[scenID] as PExploreScenario;
			
			// An ID past the enemy list is ignored instead of throwing.
			if (lastBattleID < scen.enemies.Count)
				scen.enemies[lastBattleID] = true;
		}
	}
}
