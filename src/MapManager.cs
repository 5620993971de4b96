/*
 * Holds an exploration map's roads, altars, keys, bridges, battles and loot, and sets their
 * starting states. init builds a generated map from a seed and does nothing for hand-made maps.
 * initStates then hides roads that are not on, links altars and keys, and names battle levels.
 * tryActivateRoad either raises a road, saving first, or moves the camera to a key that still has
 * to be found.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapManager : MonoBehaviour
{
	public List<Color> colorPool;
	List<Color> colorUnused = new List<Color>();
	public AnimationClip rise;
	
	public IsleStat[] wayPoints;
	public Road[] roads;
	public List<Bridge> buildable;
	public MapEnemy[] battles;
	public List<Loot> loot;

	public Loot mainObjective;
	
	public bool handMade = true;
	public string mapID = string.Empty;
	public int seed;
	public Vector2 openedAt;
	public GradeList grader;
	public void initStates()
	{
		reset();
		// Roads already on keep their tiles and only hide a needed key. Every other road loses its
		// walkable area and its tiles until activated.
		for(int i = 0; i < roads.Length; i++)
		{
			if(roads[i].state == AltarState.on)
			{
				if(roads[i].needKey && roads[i].key != null)
				{
					roads[i].key.gameObject.SetActive(false);
				}
				continue;
			}
			foreach(Transform tile in roads[i].road)
			{
				Utils.ApplyNavArea(tile.collider.bounds, false, 0);
				tile.gameObject.SetActive(false);
			}
			
			// Road 0 gets no altar wiring and is raised directly through tryActivateRoad.
			if(i == 0) continue;
			
			roads[i].altar.ID = i;
			roads[i].altar.tapped += tryActivateRoad;
			// An unlooted key leaves the altar empty; tapping the key unlocks the altar, and the
			// key takes the altar's colour.
			if(roads[i].needKey && !roads[i].key.isLooted)
			{
				roads[i].altar.state = AltarState.empty;
				roads[i].altar.gemIcon.sprite = roads[i].altar.noGem;
				roads[i].key.dropType = Loot.LootType.keystone;
				roads[i].key.tapped += roads[i].altar.unlock;
				roads[i].key.color = roads[i].altar.color;
				roads[i].key.initLooks();
			}
			else
				roads[i].altar.state = AltarState.off;
		}
		
		for(int i = 0; i < buildable.Count; i++)
		{
			buildable[i].initBuildable();
		}
		for(int i = 0; i < wayPoints.Length; i++)
		{
			// Copies each waypoint's enemy into battles, so battles must be at least as long as
			// wayPoints.
			battles[i] = wayPoints[i].enemy;
		}
		if(handMade && !string.IsNullOrEmpty(mapID)){
			for(int i = 0; i < battles.Length; i++)
				battles[i].levelName = "BattleMap" + mapID + "x" + (i + 1);
		}

		Static.instance.uManager.playAllUnits();
	}
	void reset()
	{
		colorUnused.Clear();
		colorUnused.AddRange(colorPool);
	}
	public void init(int newSeed, Vector2 genFor)
	{
		if(handMade) return;
		
		seed = newSeed;
		openedAt = genFor;
		// Seeding first makes the generator repeat the same map for a saved seed, and the
		// time-based reseed after it keeps later randomness varied.
		UnityEngine.Random.seed = seed;
		MapGenerator generator = GetComponent<MapGenerator>();
		
		if(generator != null)
		{
			generator.generateMap();
			Destroy(generator);
		}
		UnityEngine.Random.seed = (Int32)DateTime.Now.Ticks;
		for(int i = 0; i < wayPoints.Length; i++)
		{
			Destroy(wayPoints[i]);
		}
	}
	public Color randomColor
	{
		get{
		
			// Draws colours without repeats and refills the pool once all are used, so with three
			// colours the fourth read starts over.
			if(colorUnused == null || colorUnused.Count == 0)
			{
				reset();
			}
			int i = UnityEngine.Random.Range(0, colorUnused.Count);
			Color ret = colorUnused[i];
			colorUnused.RemoveAt(i);
			return ret;
		}
	}
	public void tryActivateRoad(int roadID)
	{
		// A null altar or one that is off raises the road, and an empty altar shows its key
		// instead. An altar already on does nothing.
		if(roads[roadID].altar == null || roads[roadID].altar.state == AltarState.off)
		{
			roads[roadID].state = AltarState.on;
			Static.instance.sManager.SaveGame();
			StartCoroutine(animGround(roads[roadID].road));

		}
		else if(roads[roadID].altar.state == AltarState.empty) 
			StartCoroutine(showKey(roads[roadID].key.transform));
		
	}
	IEnumerator animGround(Transform animObjects)
	{
		List<Transform> tiles = new List<Transform>();
		foreach(Transform child in animObjects)
		{
			tiles.Add(child);
		}
		// Sorts by name only when the first child's name contains Map after its first character.
		if(tiles.Count > 0  && tiles[0].name.IndexOf("Map") > 0)
		{
			tiles.Sort(tileSorter);
		}
		foreach(Transform child in tiles)
		{
			GameObject childObject = child.gameObject;
			childObject.SetActive(true);
			foreach(Transform tile in child)
			{
				Animation riseAnimation = tile.gameObject.AddComponent<Animation>();
				riseAnimation.AddClip(rise, "up");
				riseAnimation.Play("up");
			}
			// Each group rises, then after 0.4 s becomes walkable; after 0.1 s more, the area of
			// each loot it holds is made walkable only if that loot is looted.
			yield return new WaitForSeconds(0.4f);
			Utils.ApplyNavArea(childObject.collider.bounds, true, 0);
			yield return new WaitForSeconds(0.1f);
			foreach(Loot heldLoot in childObject.GetComponentsInChildren<Loot>())
			{
				Utils.ApplyNavArea(heldLoot.GetBounds(), heldLoot.isLooted, 0);
			}	
		}
	}
	int tileSorter(Transform a, Transform b)
	{
		return string.Compare(a.name, b.name);
	}
	IEnumerator showKey(Transform key)
	{
		Static.instance.uManager.stopAllUnits();
		Static.instance.MainCamera.target = key;
		Vector3 oldPos = Static.instance.MainCamera.transform.position;
		yield return new WaitForSeconds(0.2f);
		// Waits in 0.2 s steps until the camera stops moving on the key, then until it settles
		// back on the hero, before units resume.
		while(oldPos != Static.instance.MainCamera.transform.position)
		{
			oldPos = Static.instance.MainCamera.transform.position;
			yield return new WaitForSeconds(0.2f);
		}
		Static.instance.MainCamera.target = ((ExploreSManager)Static.instance.sManager).hero.transform;
		yield return new WaitForSeconds(0.2f);
		while(oldPos != Static.instance.MainCamera.transform.position)
		{
			oldPos = Static.instance.MainCamera.transform.position;
			yield return new WaitForSeconds(0.1f);
		}
		Static.instance.uManager.playAllUnits();
	}
	
}
