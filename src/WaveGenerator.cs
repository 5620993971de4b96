/*
 * Generates enemy waves, each placed on an ice tile at a random side of the existing map. cleanMap
 * must run first, since it creates the side limit maps and resets the wave count. Each generateMap
 * call then adds one wave whose units are drawn until a threat budget runs out. getReward pays a
 * random resource scaled by the wave count.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WaveGenerator : BasicGenerator{

	public int totalThreat;
	int waves;
	RangeLimits rLim;
	Dictionary<AttachSide, Dictionary<int, int>> limitMap;

	public List<GameObject> tiles;

	public bool finalWave{
		get{
			// spaceToCover is inherited, and the wave that reaches it counts as final.
			return waves >= spaceToCover;
		}
	}
	public bool initialWave{
		get{
			return waves == 0;
		}
	}

	public override void cleanMap()
	{
		if(tiles == null)
			tiles = new List<GameObject>();
		else
			tiles.Clear();
		
		if(limitMap == null)
			limitMap = new Dictionary<AttachSide,Dictionary<int, int>>();
		
		// Gives each of the AttachSide values 0 to 3 an empty limit map.
		for(int i = 0; i < 4; i++)
			if(limitMap.ContainsKey((AttachSide)i))
				limitMap[(AttachSide)i].Clear();
			else
				limitMap[(AttachSide)i] = new Dictionary<int, int>();
		waves = 0;
	}
	public override void generateMap()
	{
		waves ++;
		limitMap[AttachSide.xNeg] = sideMapper(tiles, AttachSide.xNeg, Vector2.zero);
		limitMap[AttachSide.xPos] = sideMapper(tiles, AttachSide.xPos, Vector2.zero);
		limitMap[AttachSide.zNeg] = sideMapper(tiles, AttachSide.zNeg, Vector2.zero);
		limitMap[AttachSide.zPos] = sideMapper(tiles, AttachSide.zPos, Vector2.zero);
		rLim = new RangeLimits();
		int[] vKeys = new List<int>(limitMap[AttachSide.xNeg].Keys).ToArray();
		int[] hKeys = new List<int>(limitMap[AttachSide.zNeg].Keys).ToArray();
		// Ranges run from the lowest key to one past the highest, taken from the xNeg side for z
		// and from the zNeg side for x.
		rLim.z = new Vector2(Mathf.Min(vKeys), Mathf.Max(vKeys)+1);
		rLim.x = new Vector2(Mathf.Min(hKeys), Mathf.Max(hKeys)+1);
		List<GenDefenderData> pool =
			Item.GetAll<GenDefenderData>().FindAll(x=>(Static.instance == null || Player.checkProgress(x.storyLevel)));
		int threat = totalThreat;
		if(Static.instance != null )
		{
			Vector2 lastPlayed = Player.lastCompleteMap;
			// Adds threat for progress: a last map of (2, 3) adds (20 + 3) * 3 = 69.
			threat += (int)((lastPlayed.x * 10 + lastPlayed.y) * (lastPlayed.x + 1));
		}
		
		UnitManager uManager = Static.instance != null ? Static.instance.uManager : FindObjectOfType<UnitManager>();
		AttachSide side = (AttachSide)UnityEngine.Random.Range(0, 4);

		int size = 4;

		int rand = UnityEngine.Random.Range((int)rLim.sRange(side).x+1,(int)rLim.sRange(side).y-size);
		Vector3 pos = getActualPoint(limitMap[side], rand, size);
		Dictionary<MeleeData, int> units = new Dictionary<MeleeData, int>();
		// Random defenders are drawn until threat drops to zero or below, so the last draw can
		// overshoot the budget.
		while(threat > 0)
		{
			GenDefenderData defender = pool[UnityEngine.Random.Range(0, pool.Count)];
			
			threat -= ((MeleeData)defender.data).hireRoom;
			if(units.ContainsKey(defender.data as MeleeData))
				units[defender.data as MeleeData] ++;
			else
				units[defender.data as MeleeData] = 1;
		}
		
		GameObject go = null;
		IslandData tile = Item.GetAll<IslandData>().Find(x=>x.size == 4 && x.type == IslandData.TileType.Ice);
		// Without a size-4 ice tile no wave is placed, though waves has already been counted.
		if(tile == null) return;
		go = Instantiate(tile.prefab) as GameObject;
		go.transform.position = coordsFromSpawn(pos, side, false);
		tiles.Add(go);
		BoatWave bw = go.AddComponent<BoatWave>();
		bw.size = 4;
		bw.waveUnits = units;
	}
	public void getReward(){
		List<ResourceType> rewardTypes = new List<ResourceType>();
		rewardTypes.Add(ResourceType.Wood);
		rewardTypes.Add(ResourceType.Gold);
		if(Player.checkProgress(new Vector2(1,4)))
			rewardTypes.Add(ResourceType.Stone);
		if(finalWave){
			rewardTypes.Add(ResourceType.Gem);
			rewardTypes.Add(ResourceType.Token);
		}
		ResourceType rewardType = rewardTypes[UnityEngine.Random.Range(0, rewardTypes.Count)];
		// Wave 3 gives 100, and stone gets a third of that by integer division, 33.
		int value = (50 + 25 * (waves - 1));
		if(rewardType == ResourceType.Stone)
			value /= 3;
		else if(rewardType == ResourceType.Gem)
			value = 2 + Player.unlockedEpisode;
		else if(rewardType == ResourceType.Token)
			value = 1;
		PPlayer.resources[rewardType] += value;
		((DefenseUManager)Static.instance.uManager).resourcesLoot[rewardType] += value;
		GUIManager.instance.UpdateLoot();
	}
}
