using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Random combat map: joins island tiles until the space, threat and loot budgets are all used,
/// then adds one wall pass and keeps filling.
/// </summary>
public class CombatGenerator : BasicGenerator
{
	public int totalThreat;
	public int totalLoot;

	//Guess we need references...
	public IslandGrid map;
	public GameObject units;
	
	public override void cleanMap()
	{
		// Children are destroyed one at a time with DestroyImmediate so childCount drops each
		// pass; a deferred Destroy would leave the count unchanged and never end the loop.
		while(map.transform.childCount>0)
			GameObject.DestroyImmediate(map.transform.GetChild(0).gameObject);
		while(units.transform.childCount>0)
			GameObject.DestroyImmediate(units.transform.GetChild(0).gameObject);
	}
	
	public override void generateMap()
	{
		base.generateMap();
		bool doDown = true;

		List<GenDefenderData> hiredMen = Item.GetAll<GenDefenderData>().FindAll(x=>Static.instance==null || Player.checkProgress(x.storyLevel));
		TowerData archer = Item.GetAll<TowerData>()[0];
		int track = 2;
		int currSpace = spaceToCover;
		int threat = totalThreat;
		int loot = totalLoot;
		int enemyLimit = 150;
		int defLimit = 16;
		if(Static.instance!=null)
		{
			Vector2 prog = Player.lastCompleteMap;
			loot += (int)prog.x;
			// Threat grows with progress, e.g. prog (2,3) adds (20+3)*(2+1) = 69.
			threat += (int)((prog.x*10+prog.y)*(prog.x+1));
			// Space grows the same way but scaled by prog.x, so at prog (0,y) it adds nothing;
			// prog (2,3) adds 23*2*2 = 92.
			currSpace += (int)((prog.x*10+prog.y)*prog.x*2);
			// prog (2,3) raises the defender cap by 10+1 = 11, to 27.
			defLimit += (int)(prog.x*5+prog.y/2);
		}

		List<GenDecorData> decorData = Item.GetAll<GenDecorData>().FindAll(x=>x.size==0 && x.tags.ContainsKey(IslandStyle.military));
		List<GenLootData> lootData = Item.GetAll<GenLootData>().FindAll(x=>Static.instance==null || Player.checkProgress(x.storyLevel));

		List<GameObject> islands = new List<GameObject>();

		int startSize = UnityEngine.Random.Range(2,4);
			
		GameObject isle = getTile(startSize,IslandData.TileType.Default);

		islands.Add(isle);
		isle.transform.parent = map.transform;
		isle.transform.localPosition = Vector3.zero;

		// The start tile is square, so it uses startSize squared cells of the space budget.
		int spaceLeft = currSpace-startSize*startSize;

		Dictionary<AttachSide,Dictionary<int,int>> spaceMap = new Dictionary<AttachSide,Dictionary<int,int>>();
		spaceMap[AttachSide.xNeg] = new Dictionary<int,int>();
		spaceMap[AttachSide.xPos] = new Dictionary<int,int>();
		spaceMap[AttachSide.zNeg] = new Dictionary<int,int>();
		spaceMap[AttachSide.zPos] = new Dictionary<int,int>();
		// Each side starts as a flat shore: negative sides at 0, positive sides at startSize, one
		// entry per cell along the edge.
		for(int i=0;i<startSize;i++)
		{
			spaceMap[AttachSide.xNeg][i]=0;
			spaceMap[AttachSide.xPos][i]=startSize;
			spaceMap[AttachSide.zNeg][i]=0;
			spaceMap[AttachSide.zPos][i]=startSize;
		}
	
		RangeLimits lims = new RangeLimits();
		lims.x = new Vector2(0,startSize);
		lims.z = new Vector2(0,startSize);

		// With no Static instance, which the filters above allow, the scene's own unit manager
		// spawns.
		UnitManager manager = Static.instance != null ? Static.instance.uManager : FindObjectOfType<UnitManager>();
		// The loop runs until every budget is spent; a branch that never lowers its budget keeps
		// the loop going.
		while(spaceLeft>0 || threat>0 || loot>0)
		{
			AttachSide side = AttachSide.xNeg;
			Vector3 spawnPoint = Vector3.zero;

			//Find side with sizable space left...
			for(int i=0;i<4 && spawnPoint==Vector3.zero;i++)
			{
				side = (AttachSide)i;
				spawnPoint = makeSolid(spaceMap[side],lims.sRange(side));
			}

			//Oh.. We have no space?
			if(spawnPoint == Vector3.zero)
			{
				//HACK!
				side = (AttachSide)UnityEngine.Random.Range(0,4);

				// biasGen marks that the side was forced onto the longer axis; it then also forces
				// the center placement below.
				bool biasGen = true;
				//Favor the longer sides if options run short
				if((lims.z.y-lims.z.x)>(lims.x.y-lims.x.x)*1.25f)
				{
					side = (AttachSide)UnityEngine.Random.Range(0,2);
				}
				else if((lims.x.y-lims.x.x)>(lims.z.y-lims.z.x)*1.25f)//Opposite to favor, if it can be done...
				{
					side = (AttachSide)UnityEngine.Random.Range(2,4);
				}
				else
				{
					biasGen = false;
				}

				// track counts fallback placements; it starts at 2 and is reset to -1 after a size
				// 5 tile, so size 5 grows more likely the longer none appears.
				track ++;
				
				//Every once and a while.. and this should take over size restrictions...
				//HACK! leaves as if Enemies still remain...
				if(UnityEngine.Random.Range(1,5)<track && threat>0)
				{
					track = -1;
					// Size 5 is the only size that spawns a defender camp, and only while threat
					// remains.
					startSize = 5;
				}
				//Small chance to be 4, but don't let this spill into the generator previously.
				else if(UnityEngine.Random.value>0.92f)
				{
					startSize = 4;
				}
				else
				{
					startSize = UnityEngine.Random.Range(2,4);
				}

				float choice = UnityEngine.Random.value;
				int loc;
				//Bias to edge placement
				if(choice>0.60f && !biasGen)
				{
					// Edge placement may start up to startSize-1 cells before the range so the
					// tile can overhang a corner.
					loc = UnityEngine.Random.Range((int)lims.sRange(side).x-startSize+1,(int)lims.sRange(side).y);
				}
				else//Bias to center placement
				{
					// Center placement keeps the whole tile inside the range; if the range is
					// shorter than startSize+1 this range is empty or reversed.
					loc = UnityEngine.Random.Range((int)lims.sRange(side).x+1,(int)lims.sRange(side).y-startSize);
				}
				spawnPoint = getActualPoint(spaceMap[side],loc,startSize);
			}

			// spawnPoint.z carries the tile size, not a coordinate.
			isle = getTile((int)spawnPoint.z,IslandData.TileType.Default);
			isle.transform.parent = map.transform;
			islands.Add(isle);

			Vector3 loPos = BasicGenerator.coordsFromSpawn(spawnPoint,side);
			isle.transform.localPosition = loPos;

			BasicGenerator.trimShoreMap(spaceMap,(int)spawnPoint.z,loPos);
			// Limits grow to cover the new tile so later sRange calls and the fallback bias see
			// the new extent.
			lims.x.y = Mathf.Max(lims.x.y,loPos.x+spawnPoint.z);
			lims.x.x = Mathf.Min(lims.x.x,loPos.x);
			
			lims.z.y = Mathf.Max(lims.z.y,loPos.z+spawnPoint.z);
			lims.z.x = Mathf.Min(lims.z.x,loPos.z);

			//wassup, is y the size? duh, no. Wanted one layer, not building up... Regardless, we can detect who this is by the side...
			spaceLeft -= (int)(spawnPoint.z*spawnPoint.z);

			//Defensive has priority...
			if((int)spawnPoint.z==5)
			{
				// At most defLimit defenders' room is spent even when threat is higher.
				int defs = Mathf.Min(defLimit,threat);
				float used = 0;
				DamageDealer theHut = (DamageDealer)manager.spawn((int)ID.OrcCamp_Combat,0);
				theHut.team = UnitTeam.Defenders;
				theHut.transform.parent = isle.transform;
				theHut.transform.localPosition = new Vector3(2.5f,0,2.5f);
				// used and threat both drop by hireRoom, so a camp can overshoot defs by one hire.
				while(used<defs)
				{
					//Choose defender
					GenDefenderData chose = hiredMen[UnityEngine.Random.Range(0,hiredMen.Count)];
					Unit defender = manager.spawn(chose.data,0,false,true);
					
					//Err, clean?? This code is scuff... actually, why must it be swappable code?
					if(defender==null || !defender.GetType().IsSubclassOf(typeof(DamageDealer)))
					{
						// Setting threat negative stops every later threat branch when a defender
						// cannot be spawned as a DamageDealer.
						threat = -10;
						break;
					}
					((DamageDealer)defender).team = UnitTeam.Defenders;
					Attacker attacker = defender.GetComponent<Attacker>();
					attacker.defendObject = theHut.transform;
					attacker.searchRadius = 7;

					Vector3 offset = new Vector3(UnityEngine.Random.Range(1.75f,2.25f),0,0);
					// Defenders are spread over 1.9*PI, not a full turn, so the last one does not
					// land on the first.
					attacker.transform.position = theHut.transform.position + offset.RotateY(Mathf.PI*1.9f*(used+0.5f*((MeleeData)chose.data).hireRoom)/defs);

					//Oh, also resources.
					if(chose.ID==4)
					{
						attacker.resourceType = ResourceType.Stone;
						attacker.amount = 5;
					}
					else
					{
						attacker.resourceType = ResourceType.Gold;
						if(chose.ID==3)
							attacker.amount = 10;
						else
							attacker.amount = 5;
					}
					
					used += ((MeleeData)chose.data).hireRoom;
					threat -= ((MeleeData)chose.data).hireRoom;
					
					//Keep things neat...
					defender.transform.parent = units.transform;
				}
			}//Enemies
			else if(threat>0 && spawnPoint.z>2 && UnityEngine.Random.value>0.3f)
			{
				DamageDealer defender = (DamageDealer)manager.spawn(archer,0);
				defender.team = UnitTeam.Defenders;
				// Each tower counts as 4 threat.
				threat -= 4;

				defender.transform.parent = isle.transform;
				defender.transform.localPosition = new Vector3(spawnPoint.z/2.0f,0,spawnPoint.z/2.0f);
			}//Loot
			else if(loot>0 && ((int)spawnPoint.z==4 || ((int)spawnPoint.z==3 && UnityEngine.Random.value>0.5f)))
			{
				// Only buildings sized for this tile qualify; with none, loot is not lowered and
				// this tile adds nothing.
				List<GenLootData> theEntries = lootData.FindAll(x=>x.building.islandSize==(int)spawnPoint.z);
				if(theEntries.Count>0)
				{
					GenLootData lootEntry = theEntries[UnityEngine.Random.Range(0,theEntries.Count)];
					LootableBuilding defender = (LootableBuilding)manager.spawn(lootEntry.building,0);
					defender.team = UnitTeam.Defenders;
					defender.resourceType = lootEntry.drop;
					//DUH! Resource type, not Chest #
					if(lootEntry.drop==ResourceType.Gold || lootEntry.drop==ResourceType.Wood)
						defender.amount = currSpace;
					else
						defender.amount = currSpace/(int)lootEntry.drop;

					loot --;
					defender.transform.parent = isle.transform;
					defender.transform.localPosition = new Vector3(spawnPoint.z/2.0f,0,spawnPoint.z/2.0f);
				}
			}
			else
			{
				//ok, also some decorations.
				if(UnityEngine.Random.value>0.5f)
				{
					// decorData must not be empty, or Random.Range(0,0) returns 0 and indexing
					// throws.
					GenDecorData decorEntry = decorData[UnityEngine.Random.Range(0,decorData.Count)];
					GameObject dec = (GameObject)GameObject.Instantiate(decorEntry.prefab[UnityEngine.Random.Range(0,decorEntry.prefab.Length)]);
					dec.transform.parent = isle.transform;
					Vector3 offsetted = new Vector3(0.5f,0,0.5f);
					if((int)spawnPoint.z>1)
					{
						//Certain sides need more editing than others...
						if(decorEntry.side>=0)
							offsetted.z += UnityEngine.Random.value*(spawnPoint.z-1);
						else
							offsetted.z += UnityEngine.Random.value*(spawnPoint.z-1)/5;//n-n, don't expand east or merge with below stuff
						// side below 0 spreads along x only, above 0 along z only, and 0 along
						// both; the narrow axis is cut to a fifth.
						if(decorEntry.side<=0)
							offsetted.x += UnityEngine.Random.value*(spawnPoint.z-1);
						else
							offsetted.x += UnityEngine.Random.value*(spawnPoint.z-1)/5;//n-n, don't expand east or merge with below stuff
					}
					dec.transform.localPosition = offsetted;
				}
			}

			// Runs once: after the first budget is spent, walls go down and a second full space
			// budget is granted.
			if(doDown && spaceLeft<=0)
			{
				doDown = false;
				spaceLeft = currSpace;
				//Give value for thurnstead...
				List<AttachSide> validSides = new List<AttachSide>();
				validSides.Add(AttachSide.xNeg);
				validSides.Add(AttachSide.zNeg);
				validSides.Add(AttachSide.xPos);
				validSides.Add(AttachSide.zPos);

				List<AttachSide> wallSides = new List<AttachSide>();
				int rand = UnityEngine.Random.Range(0,validSides.Count);
				wallSides.Add(validSides[rand]);
				validSides.RemoveAt(rand);

				//66% "perimeter walls", at most, 33% more junk.
				//Chance to be "center walls", and even rarer to be a nice wide dungeon wall divide...
				if(UnityEngine.Random.value<0.65f)
				{
					rand = UnityEngine.Random.Range(0,validSides.Count);
					wallSides.Add(validSides[rand]);
					validSides.RemoveAt(rand);
					if(UnityEngine.Random.value<0.15f)
					{
						rand = UnityEngine.Random.Range(0,validSides.Count);
						wallSides.Add(validSides[rand]);
						validSides.RemoveAt(rand);
					}
				}
				islands.AddRange(multyWall(spaceMap,lims,wallSides,map.gameObject,false));
				
				map.doGrid();
				
				// The shore maps are rebuilt from all islands, walls included, since trimming
				// alone does not track them.
				spaceMap[AttachSide.xNeg] = BasicGenerator.sideMapper(islands,AttachSide.xNeg,lims.x);
				spaceMap[AttachSide.xPos] = BasicGenerator.sideMapper(islands,AttachSide.xPos,lims.x);
				spaceMap[AttachSide.zNeg] = BasicGenerator.sideMapper(islands,AttachSide.zNeg,lims.z);
				spaceMap[AttachSide.zPos] = BasicGenerator.sideMapper(islands,AttachSide.zPos,lims.z);
			}
		}
	}
}
