/*
 * Picks sprites for map entities and builds an island's wall and cloud dressing. GradeList holds
 * one EntityGradeData per EntityList value, and SimpleGrader and WallPlacer copy a face from it
 * onto their SpriteRenderer. IslandGrid.doGrid moves its child nodes onto an integer x/z grid,
 * then picks each wall's sprite from which neighbours are walls. doCloud scores the height profile
 * of the four sides, handles them from highest score down, trims each side's range against sides
 * already done, and lays corners and cloud pieces from the BorderClouds prefab under one cloud
 * root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EntityGradeData
{
	public EntityList name;
	public Sprite[] faceList;
	public EntityTypes tag;
	public int subStep=1;
}

public class GradeList : MonoBehaviour
{
	/// <summary>
	/// Read by position: entry k must describe EntityList value k, since callers index this array
	/// with the cast enum.
	/// </summary>
	public EntityGradeData[] entities;
}

public class SimpleGrader : MonoBehaviour
{
	public EntityList myType;

	public virtual void goRandom(GradeList grader)
	{
		//0 isn't random (clean)
		//1-11 are buildings
		if((int)myType > (int)EntityList.Wall || myType == EntityList.House)
			setLooks(grader.entities[(int)myType], UnityEngine.Random.Range(0,grader.entities[(int)myType].faceList.Length));
	}
	
	public virtual void setLooks(EntityGradeData data, int grade, int variation=0)
	{	
		SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		if(spriteRenderer != null)
			spriteRenderer.sprite = data.faceList[grade];
	}
	
	/// <summary>
	/// Inverse of setLooks. A missing renderer and a sprite not in faceList both give 0, the same
	/// as a match at index 0.
	/// </summary>
	public int lookNumber(EntityGradeData data)
	{
		SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		if(spriteRenderer == null)
			return 0;
		
		for(int i=0; i<data.faceList.Length; i++)
		{
			if(data.faceList[i] == spriteRenderer.sprite)
			{
				return i;
			}
		}
		
		return 0;
	}
}

public class WallPlacer : SimpleGrader 
{
	public int level = 0;

	/// <summary>
	/// Ignores grade and shows faceList[level * subStep + variation]. Example: subStep 4 and a Unit
	/// at level 2 give level 1, so variation 3 shows faceList[7]. Without a Unit the level field
	/// keeps its last value.
	/// </summary>
	public override void setLooks(EntityGradeData data, int grade, int variation=0)
	{
		Unit unit = GetComponent<Unit>();
		if(unit != null)
			level = unit.level - 1;
		SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		if(spriteRenderer != null)
			spriteRenderer.sprite = data.faceList[(level * data.subStep) + variation];
	}
}

public class IslandGrid : MonoBehaviour 
{
	public GameObject grades;
	public BorderClouds clouds;
	
	private void Start()
	{
		Destroy(this);
	}
	
	public void doGrid()
	{
		bool mapMapper = transform.parent != null && transform.parent.name.IndexOf("Animated")>= 0;
	
		EntityGradeData wallData = grades.GetComponent<GradeList>().entities[(int)EntityList.Wall];
		Dictionary<Vector2, WallPlacer> tempWalls = new Dictionary<Vector2, WallPlacer>();
		for(int i=0; i<gameObject.transform.childCount; i++)
		{
			Transform node = gameObject.transform.GetChild(i);
			if(mapMapper){
				// Puts the child index, padded to two digits, before the part of the name from
				// "Map" on: "Tile Map" as child 7 becomes "07Map". Reruns only renew the number.
				string s = string.Empty;
				if(i<10) s = "0";
				int ind = node.name.IndexOf("Map");
				node.name = s + i + node.name.Substring(ind);
			}
			Vector3 nodePos = node.localPosition;
			// Half of y is added to both x and z before rounding, and y becomes 0. Example: (1, 2,
			// 3) becomes (2, 0, 4).
			node.localPosition = new Vector3(Mathf.RoundToInt(nodePos.x + nodePos.y/2), 0,Mathf.RoundToInt(nodePos.z + nodePos.y/2));
			
			WallPlacer wallPlacer = node.GetComponentInChildren<WallPlacer>();
			if(wallPlacer != null)
			{
				Vector2 pos = new Vector2(node.localPosition.x, node.localPosition.z);
				if(tempWalls.ContainsKey(pos)){
					Debug.LogError("Double walls at "+pos.ToString());
				} else {
					tempWalls[pos] = wallPlacer;
				}
			}
		}
		if(tempWalls.Count <= 0)
			return;
		Vector2 vecX = new Vector2(0, -1);
		Vector2 vecZ = new Vector2(-1, 0);
		
		foreach(KeyValuePair<Vector2, WallPlacer> wall in tempWalls)
		{
			bool up = tempWalls.ContainsKey(wall.Key + vecX);
			bool left = tempWalls.ContainsKey(wall.Key + vecZ);
			
			// Up is the wall at z - 1 and left the wall at x - 1. Left adds 1 and up adds 2 to the
			// variation, so a wall at (4, 5) beside walls at (4, 4) and (3, 5) gets 3.
			if(up && left){
				wall.Value.setLooks(wallData, 0, 3);
			}else if(up){
				wall.Value.setLooks(wallData, 0, 2);
			}else if(left){
				wall.Value.setLooks(wallData, 0, 1);
			}else{
				wall.Value.setLooks(wallData, 0, 0);
			}
		}
	}
	
	public void doCloud(Dictionary<AttachSide, Dictionary<int,int>> sideIn=null, RangeLimits limitsIn=null)
	{
		BorderClouds myClouds = GetComponentInChildren<BorderClouds>();
		if(myClouds == null){
			myClouds = (BorderClouds) Instantiate(clouds);
			myClouds.name = myClouds.name.Replace("(Clone)","");
			myClouds.transform.parent = transform;
			myClouds.transform.localPosition = Vector3.zero;
		}else{
			// DestroyImmediate removes each child at once, so childCount drops and the loop can
			// end.
			while(myClouds.transform.childCount > 0){
				DestroyImmediate(myClouds.transform.GetChild(0).gameObject);
			}
		}
		
		List<GameObject> children = new List<GameObject>();
		for(int i=0; i<transform.childCount; i++){
			children.Add(transform.GetChild(i).gameObject);
		}
		
		Dictionary<AttachSide, Dictionary<int,int>> sides;
		RangeLimits limits;
		if(sideIn == null)
		{
			sides = new Dictionary<AttachSide, Dictionary<int,int>>();
			// Each map goes from a position along the side to a height. Two more keys,
			// int.MinValue and int.MaxValue, are written later with the heights at the ends of the
			// trimmed range.
			sides[AttachSide.xNeg] = BasicGenerator.sideMapper(children, AttachSide.xNeg, Vector2.zero);
			sides[AttachSide.zNeg] = BasicGenerator.sideMapper(children, AttachSide.zNeg, Vector2.zero);
			sides[AttachSide.xPos] = BasicGenerator.sideMapper(children, AttachSide.xPos, Vector2.zero);
			sides[AttachSide.zPos] = BasicGenerator.sideMapper(children, AttachSide.zPos, Vector2.zero);
			
			limits = new RangeLimits();
			//Since you want these to start in a corner, I use the min ID value, which is all I need to guarantee a corner startup
			int[] x = new List<int>(sides[AttachSide.xNeg].Keys).ToArray();
			int[] z = new List<int>(sides[AttachSide.zNeg].Keys).ToArray();
			//Doesn't really matter which side gets used here
			limits.z = new Vector2(Mathf.Min(x), Mathf.Max(x)+1);
			limits.x = new Vector2(Mathf.Min(z), Mathf.Max(z)+1);
		}else{
			sides = sideIn;
			myClouds.transform.localPosition = Vector3.zero;
			limits = limitsIn;
		}
		
		Dictionary<AttachSide, int> maxLengths = new Dictionary<AttachSide, int>();
		for(AttachSide s = AttachSide.xNeg; s <= AttachSide.zPos; s++)
		{
			Dictionary<int,int> sideDic = sides[s];
			maxLengths[s] = 0;
			// Scores the deepest valley between two peaks: the lower peak minus the lowest value
			// between them. The first value counts as a peak. Example: 3,1,1,4,2 scores min(3,4) -
			// 1 = 2. A valley is scored only once the rise after it ends in a step that does not
			// rise.
			Vector2 lineR = limits.sRange(s);
			
			bool logged = false;
			bool heightLogger = true;
			int currHLoc = sideDic[(int)lineR.x];
			int currHVal = sideDic[(int)lineR.x];

			int minVal = int.MaxValue;
			for(int i = (int)lineR.x+1; i<(int)lineR.y; i++)
			{
		
				// The > binds before the !=. This fires on a non-rising step while heightLogger is
				// true, meaning a peak has ended, and on a rising step while it is false, meaning
				// a dip has ended.
				if(sideDic[i] > sideDic[i-1] != heightLogger)
				{
					if(heightLogger == true)
					{
						if(logged){
							maxLengths[s] = Mathf.Max(maxLengths[s], Mathf.Min(currHVal, currHLoc) - minVal);
						}
						logged = true;
						currHLoc = currHVal;
						// The next peak is measured from this dip on.
						currHVal = sideDic[i];
						minVal = sideDic[i];
					}
					heightLogger = !heightLogger;
				}
				
				if(sideDic[i] > currHVal)
				{
					currHVal = sideDic[i];
				}
				
				
				if( sideDic[i] < minVal )
					minVal = sideDic[i];
			}
		}
		
		// Sorts the sides by score, highest first, by repeatedly removing the largest remaining
		// entry. Scores are never below 0, so a side is always found. A tie goes to the entry met
		// first in enumeration.
		List<AttachSide> sideList = new List<AttachSide>();
		while(maxLengths.Count > 0)
		{
			int maxFound = int.MinValue; AttachSide found = AttachSide.xPos;
			foreach(KeyValuePair<AttachSide,int> sitem in maxLengths){
				if(sitem.Value > maxFound){
					maxFound = sitem.Value;
					found = sitem.Key;
				}
			}
			sideList.Add(found);
			maxLengths.Remove(found);
		}
		
		for(int sCounter = 0; sCounter < sideList.Count; sCounter++)
		{
			// Because of this order, every earlier side has already stored its end heights under
			// int.MinValue and int.MaxValue before this side reads them.
			Vector2 range = limits.sRange(sideList[sCounter]);
		 	//RangeLimits should make this work
			for(int i = 0; i<sCounter; i++)
			{
				// An earlier side is skipped when it and this side fall on the same side of zNeg
				// in enum order.
				if(sideList[i] < AttachSide.zNeg == sideList[sCounter] < AttachSide.zNeg)
				{
					continue;
				}
				
				// A side with an even enum value reads the earlier side's int.MinValue entry, and
				// an odd one reads its int.MaxValue entry. An odd earlier side caps the range end
				// at that height; an even one raises the range start to the negated height.
				if((int)sideList[sCounter]%2 == 0)
				{
					if((int)sideList[i]%2 == 1)
						range.y = Mathf.Min(range.y, sides[sideList[i]][int.MinValue]);
					else 
						range.x = Mathf.Max(range.x, -sides[sideList[i]][int.MinValue]);
				} else {
					if((int)sideList[i]%2 == 1)
						range.y = Mathf.Min(range.y, sides[sideList[i]][int.MaxValue]);
					else 
						range.x = Mathf.Max(range.x, -sides[sideList[i]][int.MaxValue]);
				}
			}
			Dictionary<int,int> sideDic = sides[sideList[sCounter]];
			sideDic[int.MinValue] = sideDic[(int)range.x];
			sideDic[int.MaxValue] = sideDic[(int)range.y - 1];

			GameObject newInstance;
			int cloudCounter = 0;
			int height = sideDic[(int)range.x];
			trySpawnCorner(new Vector3(height, (int)range.x, 0), sideList[sCounter], true, myClouds);
			// Runs one index past the end so that the last run is closed at i == range.y.
			for(int i = (int)range.x+1; i<=(int)range.y; i++)
			{
				if(i == (int)range.y || height != sideDic[i])
				{
					// Fills a flat run with pieces placed backward from i. More than 4 remaining
					// takes a random 2 or 3, exactly 3 takes 3, and anything else takes 2. A count
					// of 4 places pieces at i and i - 2. Counts of 1 or less place nothing, and at
					// the side's end a larger count first drops by one.
					int value = cloudCounter;
					if(i == (int)range.y) trySpawnCorner(new Vector3(height, i, 0), sideList[sCounter], false, myClouds);
					if(value > 1){
						if(i == (int)range.y) value--;
						while(value>0){
							int size;
							if(value > 4)
								size = UnityEngine.Random.Range(2,4);
							else if(value == 3)
								size = 3;
							else
								size = 2;
							newInstance = getCloud(size, sideList[sCounter]);
							Vector3 spawnPoint = new Vector3(height, (float)i+value-cloudCounter, size);
							value -= size;
							
							newInstance.transform.parent = myClouds.transform;
							newInstance.transform.position = BasicGenerator.coordsFromSpawn(spawnPoint,sideList[sCounter]);
						}
					}
					
					if(i == (int)range.y)break;
					
					cloudCounter = 0;
					// Step down: closes with a corner, then fills height - sideDic[i] - 1 cells
					// using the crossing side's sprites. From 7 down to 2 the count is 4, which
					// places pieces at heights 4 and 6.
					if(height > sideDic[i])
					{
						trySpawnCorner(new Vector3(height, i, 0), sideList[sCounter], false, myClouds);
						value = height - sideDic[i] - 1;
						AttachSide nextSide = AttachSide.xPos;
						if(sideList[sCounter] == AttachSide.xPos || sideList[sCounter] == AttachSide.xNeg)
						{
							nextSide = AttachSide.zPos;
						}
						
						if(value > 0){
							while(value>0){
								int size;
								if(value > 4)
									size = UnityEngine.Random.Range(2,4);
								else if(value == 3)
									size = 3;
								else
									size = 2;
									
								newInstance = getCloud(size, nextSide);
								value -= size;
								Vector3 spawnPoint = new Vector3(height - value - 1, i, size);
								newInstance.transform.parent = myClouds.transform;
								newInstance.transform.position = BasicGenerator.coordsFromSpawn(spawnPoint, sideList[sCounter], true, 1);
							}
						}
					}
					else if(height < sideDic[i])
					{
						// Step up: opens a corner at the new height and fills the rise from the
						// low end. From 2 up to 6 the count is 3, which places one size-3 piece at
						// height 2.
						trySpawnCorner(new Vector3(sideDic[i], i, 0), sideList[sCounter], true, myClouds);
						value = sideDic[i] - height - 1;
						AttachSide nextSide = AttachSide.xNeg;
						if(sideList[sCounter] == AttachSide.xPos || sideList[sCounter] == AttachSide.xNeg)
						{
							nextSide = AttachSide.zNeg;
						}
						
						if(value > 0){
							while(value>0){
								int size; 
								if(value > 4)
									size = UnityEngine.Random.Range(2,4);
								else if(value == 3)
									size = 3;
								else
									size = 2;
								newInstance = getCloud(size, nextSide);
								value -= size;
								Vector3 spawnPoint = new Vector3(height + value, i, size);
								newInstance.transform.parent = myClouds.transform;
								newInstance.transform.position = BasicGenerator.coordsFromSpawn(spawnPoint, sideList[sCounter], true, -1);
							}
						}
					}
					
					height = sideDic[i];
				}
				else
				{
					cloudCounter++;
				}
			}
		}
		
		// Moves the root to the world origin and then negates its local offset. Under an
		// unrotated, unscaled parent at P, this leaves its localPosition at P.
		if(sideIn != null){
			myClouds.transform.position = Vector3.zero;
			myClouds.transform.localPosition = -1 * myClouds.transform.localPosition;
		}
	}
	
	/// <summary>
	/// Size 2 picks a two-piece sprite and any other size a three-piece one. Positive sides use the
	/// pos sets. The copy has no parent yet, and x sides get a mirrored, taller scale.
	/// </summary>
	protected GameObject getCloud(int size, AttachSide side){
		GameObject pick;
		if(size == 2)
		{
			if(side == AttachSide.zPos || side == AttachSide.xPos)
				pick = clouds.pos2[UnityEngine.Random.Range(0, clouds.pos2.Length)];
			else
				pick = clouds.neg2[UnityEngine.Random.Range(0, clouds.neg2.Length)];
		} else {
			if(side == AttachSide.zPos || side == AttachSide.xPos)
				pick = clouds.pos3[UnityEngine.Random.Range(0, clouds.pos3.Length)];
			else 
				pick = clouds.neg3[UnityEngine.Random.Range(0, clouds.neg3.Length)];
		}
		GameObject cloud = (GameObject) Instantiate(pick);
		if(side == AttachSide.xPos || side == AttachSide.xNeg)
		{
			cloud.transform.localScale = new Vector3(-1,1.33f,1);
		}
		return cloud;
	}
	
	/// <summary>
	/// Skips the corner if a piece already sits at the same world position, so a corner shared by
	/// two sides or two steps appears only once. Unity's Vector3 equality allows a tiny tolerance.
	/// </summary>
	protected void trySpawnCorner(Vector3 spawnPoint, AttachSide side, bool open, BorderClouds myClouds){
		
		Vector3 pos = BasicGenerator.coordsFromSpawn(spawnPoint, side, false);
		foreach(Transform child in myClouds.transform)
		{
			if(child.position == pos)
				return;
		}

		
		GameObject pick;
		if(side == AttachSide.xNeg)
		{
			if(open) pick = clouds.top;
			else pick = clouds.right;
		}
		else if(side == AttachSide.xPos)
		{
			if(open) pick = clouds.left;
			else pick = clouds.bottom;
		}
		else if(side == AttachSide.zNeg)
		{
			if(open) pick = clouds.top;
			else pick = clouds.left;
		}
		else
		{
			if(open) pick = clouds.right;
			else pick = clouds.bottom;
		}
		
		GameObject corner = (GameObject) Instantiate(pick);
		corner.transform.parent = myClouds.transform;
		corner.transform.position = pos;
		
	}
}
