/*
 * Builds a chain of islands joined by tile roads, running from enterPoint to exitPoint, and tracks
 * each link's altar, key and open state. generateMap first picks a class and connector sides for
 * every island and builds each one with generateIsland. generateIsland stores the island's shore
 * map, bounds and connectors on its IsleStat. Only after every island exists does a second pass
 * lay each road with generateRoad, which reads those stored values through getRestrict, and move
 * the island so its entry tile meets the road's last tile. cleanMap empties the road and island
 * containers, and Road shows or hides one link as its state changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class MapGenerator : BasicGenerator
{
	/// <summary>
	/// Base road length in tile units; generateRoad stretches it by up to half again, according to
	/// the size of the shift.
	/// </summary>
	public int distanceToCover;
	/// <summary>
	/// Island containers, visited in order. roads is indexed one past these, because its last entry
	/// runs from the final island to exitPoint.
	/// </summary>
	public IsleStat[] isles;
	public GameObject[] roads;
	public GameObject enterPoint;
	public GameObject exitPoint;
	public GameObject chest;
	public GameObject altar;
	public GameObject goblin;
	/// <summary>
	/// Set in generateMap; both generators read openedAt and loot from it, so generateMap must run
	/// first.
	/// </summary>
	MapManager map;

	public MapGenerator ()
	{
	}

	/// <summary>
	/// DestroyImmediate lowers childCount at once, which is what lets each while loop end; a
	/// deferred destroy would leave the count unchanged.
	/// </summary>
	public override void cleanMap ()
	{
		foreach (var island in isles)
		{
			while (island.transform.childCount > 0)
			{
				DestroyImmediate(island.transform.GetChild(0).gameObject);
			}
		}
		
		foreach (var road in roads)
		{
			while (road.transform.childCount > 0)
			{
				DestroyImmediate(road.transform.GetChild(0).gameObject);
			}
		}
	}

	public override void generateMap ()
	{
		base.generateMap ();
		map = gameObject.GetComponent<MapManager>();
		map.loot.Clear();

		GameObject ptr = enterPoint;
		// One travel direction for the whole map; every road uses it as its main axis.
		AttachSide cursor = (AttachSide)Random.Range(0, 4);
		float deviator = 0f;

		//generate islands
		List<IslandClass> steps = new List<IslandClass>();

		for (int i = 0; i < isles.Length; i++)
		{
			// The island after a key_hidden one is forced to key_holder; any other island is
			// equally likely to be normal or key_self.
			if (i > 0 && steps[i - 1] == IslandClass.key_hidden) steps.Add(IslandClass.key_holder);
			else
			{
				var opts = new List<IslandClass>();

				opts.Add(IslandClass.normal);
				opts.Add(IslandClass.key_self);

				steps.Add(opts[Random.Range(0, opts.Count)]);
			}

			var isleCons = new List<AttachSide>();
			var freeSides = new List<AttachSide>();
			// Entry candidates are every side except cursor.
			for (int j = 0; j < 4; j++) if (j != (int)cursor) freeSides.Add((AttachSide)j);

			AttachSide tryedSide = AttachSide.xNeg;
			// When deviator's size passes 0.2, the perpendicular side matching its sign is held
			// back from the entry pick and offered again for the exit pick.
			if (Mathf.Abs(deviator) > 0.2f)
			{
				if ((int)cursor <= 1) tryedSide = AttachSide.zNeg;
				else tryedSide = AttachSide.xNeg;

				if (deviator > 0) tryedSide = (AttachSide)((int)tryedSide + 1);
				freeSides.Remove(tryedSide);
			}
			//first connector
			isleCons.Add(freeSides[Random.Range(0, freeSides.Count)]);

			// key_holder islands get only an entry. Other islands also get an exit, picked after
			// removing the entry and cursor's pair partner.
			if (steps[i] != IslandClass.key_holder)
			{
				if (Mathf.Abs(deviator) > 0.2f) freeSides.Add(tryedSide);
				freeSides.Add(cursor);
				freeSides.Remove(isleCons[0]);
				// Flips the low bit within cursor's pair of sides, e.g. 0 gives 1 and 3 gives 2.
				freeSides.Remove((AttachSide)((int)cursor / 2 * 2 + 1 - (int)cursor % 2));

				//second connector
				isleCons.Add(freeSides[Random.Range(0, freeSides.Count)]);
			}

			// key_hidden needs a third connector; if none is left, the island is downgraded to
			// normal.
			if (steps[i] == IslandClass.key_hidden)
			{
				freeSides.Remove(cursor);
				freeSides.Remove(isleCons[1]);

				if (freeSides.Count == 0) steps[i] = IslandClass.normal;
				else isleCons.Add(freeSides[Random.Range(0, freeSides.Count)]);
			}


			//Isle generate
			generateIsland(isles[i], steps[i], (IslandStyle)Random.Range(0, 4), isleCons);
			// generateIsland gives the first connector to the goblin, so altars[0] sits on the
			// exit connector; it becomes the altar of map.roads[i + 1].
			map.roads [i + 1].altar = isles[i].altars[0];
			if (steps[i] == IslandClass.key_self)
			{
				// A key_self island's own chest is the key for its exit road.
				map.roads[i + 1].key = isles[i].chest;
			}
			map.battles[i] = isles[i].enemy;
		}

		//place islands & generate roads
		for (int i = 0; i < isles.Length; i++)
		{
			// The first road starts at enterPoint, has no entry restriction and begins along
			// cursor.
			Vector2 enterLim = Vector2.zero;
			AttachSide align = cursor;
			if (i > 0)
			{
				// Later roads start on the previous island's exit side and keep within that
				// island's restriction there.
				enterLim = isles[i - 1].getRestrict(isles[i - 1].isleCons [1], cursor, true);
				align = isles[i - 1].isleCons [1];
			}

			// Limits the road's tail so it can meet this island's entry tile.
			Vector2 exitLim = isles[i].getRestrict(isles[i].isleCons [0], cursor, false);

			ptr = generateRoad(roads[i].transform, ptr, cursor, align, Random.value - 0.5f, enterLim, exitLim);

			// Moves the island so its entry tile lands on the road's last tile, then shifts it by
			// one tile size on that axis so the two abut rather than overlap.
			Vector3 newIslePosition = ptr.transform.localPosition - isles[i].attachPoints[isles[i].isleCons [0]].transform.localPosition;

			if (isles[i].isleCons [0] == AttachSide.xNeg) newIslePosition.x += ptr.collider.bounds.size.x;
			else if (isles[i].isleCons [0] == AttachSide.xPos) newIslePosition.x -= isles[i].attachPoints[isles[i].isleCons [0]].collider.bounds.size.z;
			else if (isles[i].isleCons [0] == AttachSide.zNeg) newIslePosition.z += ptr.collider.bounds.size.z;
			else if (isles[i].isleCons [0] == AttachSide.zPos) newIslePosition.z -= isles[i].attachPoints[isles[i].isleCons [0]].collider.bounds.size.z;
			
			isles[i].transform.localPosition = newIslePosition;

			// The next road starts from this island's exit tile.
			ptr = isles[i].attachPoints[isles[i].isleCons [1]];
		}

		deviator = Random.value - 0.5f;
		// The closing road gets a zero exit limit, so nothing restricts its tail.
		ptr = generateRoad(roads[roads.Length - 1].transform, ptr, cursor, isles[isles.Length - 1].isleCons [1], deviator, isles[isles.Length - 1].getRestrict(isles[isles.Length - 1].isleCons [1], cursor, true), Vector3.zero);

		Vector3 exitPos = ptr.transform.position;
		// Puts the exit marker just past the last tile; the negative sides use a fixed step of 3.
		if (cursor == AttachSide.xPos) exitPos.x += ptr.collider.bounds.size.x;
		else if (cursor == AttachSide.xNeg) exitPos.x -= 3;
		else if (cursor == AttachSide.zPos) exitPos.z += ptr.collider.bounds.size.z;
		else if (cursor == AttachSide.zNeg) exitPos.z -= 3;
		exitPoint.transform.position = exitPos;
	}

	/// <summary>
	/// Lays tiles from startingPoint until their summed sizes reach lenght, and returns the last
	/// tile. Each tile goes straight along align with a random sideways slide, or sometimes turns
	/// perpendicular toward the sign of shift. In enterLim and exitLim, x is a zone length near
	/// that end and y caps the summed slide inside the zone. Callers pass cursor as align and the
	/// connector side as starter.
	/// </summary>
	GameObject generateRoad(Transform parent, GameObject startingPoint, AttachSide align, AttachSide starter, float shift, Vector2 enterLim, Vector2 exitLim)
	{

		// For example, distanceToCover 20 and shift -0.3 give lenght 20 + 6 = 26.
		int lenght = distanceToCover + (int)(distanceToCover * Mathf.Abs(shift));
		int traveled = 0;
		int lateralOffset = 0;
		bool lastMove = true;
		int alignment = 0;
		int exitAlignment = 0;
		GameObject[] veggie = ((GenDecorData)Data.GetByID(74)).prefab;
		GameObject[] veggierot = ((GenDecorData)Data.GetByID(75)).prefab;
		GameObject[] veggie2 = ((GenDecorData)Data.GetByID(76)).prefab;
		bool added = Player.checkProgress(((GenDecorData)Data.GetByID(76)).unlock, map.openedAt);

		GameObject ptr = startingPoint;
		while (traveled < lenght)
		{
			// The tile size is 2 or 3, because the int upper bound is exclusive.
			int tileSize = Random.Range(2, 4);
			Vector3 spawnPoint = ptr.transform.position;
			AttachSide nextSide = align;

			if (traveled == 0)
			{
				nextSide = starter;
				// The first tile counts toward the entry zone, so a nonzero zone is lengthened by
				// that tile's size.
				if (enterLim.x > 0) enterLim.x += tileSize;
			}

			if (lenght - traveled - tileSize <= 0)
			{
				// The closing tile is widened to at least the previous tile's width.
				if(tileSize < ptr.collider.bounds.size.x) tileSize = (int)ptr.collider.bounds.size.x;
			}

			//turn to perpendicular
			if (lateralOffset < traveled * Mathf.Abs(shift) && lenght - traveled - tileSize > exitLim.x && traveled > enterLim.x && Random.value > 0.6f && traveled > 0)
			{
				// A turn needs lateral drift lagging behind traveled*|shift|, a position outside
				// both end zones, a tile other than the first, and a 40% roll. For example,
				// traveled 10 with shift 0.3 allows turns while lateralOffset is under 3.
				lateralOffset += tileSize;
				if ((int)align <= 1)
				{
					if (shift > 0) nextSide = AttachSide.zPos;
					else nextSide = AttachSide.zNeg;
					
					// Lines the turned tile up with ptr's far edge along align before it steps
					// sideways.
					if (align == AttachSide.xPos)
						spawnPoint.x += Mathf.Max(0, ptr.collider.bounds.size.x - tileSize);
					else spawnPoint.x -= Mathf.Max(0, tileSize - ptr.collider.bounds.size.x);
				}
				else
				{
					if (shift > 0) nextSide = AttachSide.xPos;
					else nextSide = AttachSide.xNeg;
					
					if (align == AttachSide.zPos)
						spawnPoint.z += Mathf.Max(0, ptr.collider.bounds.size.x - tileSize);
					else spawnPoint.z -= Mathf.Max(0, tileSize - ptr.collider.bounds.size.x);
				}
			}
			
			//coordinate 
			if (nextSide == AttachSide.xPos)
				spawnPoint.x += ptr.collider.bounds.size.x;
			else if (nextSide == AttachSide.xNeg)
				spawnPoint.x -= tileSize;
			else if (nextSide == AttachSide.zPos)
				spawnPoint.z += ptr.collider.bounds.size.z;
			else if (nextSide == AttachSide.zNeg)
				spawnPoint.z -= tileSize;
			
			//use sloop
			if (nextSide == align)
			{
				// Before clamping, the slide runs from 1 - tileSize to ptr width - 1, so the new
				// tile shares at least one unit of edge with ptr.
				int logOffset = Random.Range(1 - tileSize, (int)ptr.collider.bounds.size.x);

				// Inside the entry zone, the running slide may not pass enterLim.y on that value's
				// side. For example, with enterLim.y 2, alignment 1 and logOffset 3, the offset is
				// cut to 1.
				if (traveled <= enterLim.x)
				{
					while ((alignment + logOffset) > 0 == enterLim.y > 0 && Mathf.Abs(alignment + logOffset) > Mathf.Abs(enterLim.y)) if (enterLim.y > 0) logOffset --; else logOffset ++;
					alignment += logOffset;
				}
				// The same clamp applies near the exit, using the opposite sign of exitLim.y.
				if (lenght - traveled - tileSize <= exitLim.x)
				{
					while((exitAlignment + logOffset) > 0 == exitLim.y < 0 && Mathf.Abs(exitAlignment + logOffset) > Mathf.Abs(exitLim.y)) if (exitLim.y < 0) logOffset --; else logOffset ++;
					exitAlignment += logOffset;
				}

				// Travel along x slides the tile in z, and travel along z slides it in x.
				if ((int)nextSide <= 1) spawnPoint.z += logOffset;
				else spawnPoint.x += logOffset;

				if (lastMove)
				{
					// After a straight move, an extreme slide leaves a single unit of contact, so
					// a size-1 corner tile is set at the joint.
					if (logOffset == 1 - tileSize || logOffset == (int)ptr.collider.bounds.size.x - 1)
					{
						GameObject corner = getTile(1);
						Vector3 cornerPosition = spawnPoint;

						if (nextSide == AttachSide.xPos) cornerPosition.x --;
						else if (nextSide == AttachSide.xNeg) cornerPosition.x += tileSize;

						if (nextSide == AttachSide.zPos) cornerPosition.z --;
						else if (nextSide == AttachSide.zNeg) cornerPosition.z += tileSize;

						if (logOffset == 1 - tileSize)
						{
							if ((int)nextSide <= 1) cornerPosition.z = ptr.transform.position.z - 1;
							else cornerPosition.x = ptr.transform.position.x - 1;
						}
						else
						{
							if ((int)nextSide <= 1) cornerPosition.z = ptr.transform.position.z + ptr.collider.bounds.size.z;
							else cornerPosition.x = ptr.transform.position.x + ptr.collider.bounds.size.x;
						}

						corner.transform.position = cornerPosition;
						corner.transform.parent = parent;
					}
				}
			}

			//fix downstream corner
			if (traveled == 0)
			{
				// On the first tile, when the road starts sideways and align has low bit 1, the
				// tile is moved to line up with ptr's far edge.
				if (starter != align && (int)align % 2 == 1)
				{
					if (tileSize < (int)ptr.collider.bounds.size.x)
					{
						if ((int)nextSide <= 1) spawnPoint.z += (int)ptr.collider.bounds.size.x - tileSize;
						else spawnPoint.x += (int)ptr.collider.bounds.size.x - tileSize;
					}
				}
			}



			GameObject tile = getTile(tileSize);
			tile.transform.position = spawnPoint;
			tile.transform.parent = parent;
			//Vegetation
			if(tileSize == 3 && Random.value > 0.92f)
			{
				// Size-3 tiles have an 8% chance of vegetation, using the rotated set when travel
				// runs along z. Size-2 tiles get the third set only once its unlock is reached;
				// every piece is registered as loot.
				GameObject veg;
				if((int)nextSide <= 1)
				{
					veg = (GameObject)Instantiate(veggie[Random.Range(0, veggie.Length)]);
				}
				else
				{
					veg = (GameObject)Instantiate(veggierot[Random.Range(0, veggierot.Length)]);
				}
				veg.transform.parent = tile.transform;
				veg.transform.localPosition = Vector3.zero;
				GetComponent<MapManager>().loot.Add(veg.GetComponent<Loot>());
				
			}
			else if(added && tileSize == 2 && Random.value > 0.92f)
			{
				GameObject veg2 = (GameObject)Instantiate(veggie2[Random.Range(0, veggie2.Length)]);
				veg2.transform.parent = tile.transform;
				veg2.transform.localPosition = Vector3.zero;
				GetComponent<MapManager>().loot.Add(veg2.GetComponent<Loot>());
			}
			// Corner tiles depend on whether the previous tile also went straight.
			lastMove = nextSide == align;
			ptr = tile;
			traveled += tileSize;
		}

		return ptr;
	}

	/// <summary>
	/// Grows an island from a square until about spaceToCover area is used, and adds decor and
	/// walls. It then places an entry tile per connector, with the enemy on the first and altars on
	/// the rest. Finally it saves limitMap, limits and the connectors on parent for the placement
	/// pass.
	/// </summary>
	void generateIsland(IsleStat parent, IslandClass stepType, IslandStyle visualType, List<AttachSide> wayPoints)
	{
		var tiles = new List<GameObject>();

		int startingSize = Random.Range(3, 5);
		var tile = getTile(startingSize);

		tiles.Add(tile);
		tile.transform.parent = parent.transform;
		tile.transform.localPosition = Vector3.zero;

		// For example, spaceToCover 40 with a starting size of 4 leaves 24; the loop stops once
		// freespace is no longer positive, so it can overshoot.
		int freespace = spaceToCover - startingSize * startingSize;

		if (stepType == IslandClass.key_holder || stepType == IslandClass.key_self)
		{
			var ch = (GameObject)Instantiate(chest);
			ch.transform.parent = tile.transform;
			ch.transform.localPosition = new Vector3(startingSize * 0.5f, 0, startingSize * 0.5f);
			parent.chest = ch.GetComponent<LootChest>();
		}

		UnitManager uMan = Static.instance.uManager;
		// For each side, maps a row index to that side's shore coordinate. The starting square
		// sets rows up to size-1 to 0 on sides 0 and 2, and to size on sides 1 and 3.
		var limitMap = new Dictionary<AttachSide, Dictionary<int, int>>(); 
		limitMap[AttachSide.xNeg] = new Dictionary<int, int>();
		limitMap[AttachSide.xPos] = new Dictionary<int, int>();
		limitMap[AttachSide.zNeg] = new Dictionary<int, int>();
		limitMap[AttachSide.zPos] = new Dictionary<int, int>();

		for (int i = 0; i < startingSize; i++)
		{
			limitMap[AttachSide.xNeg][i] = 0;
			limitMap[AttachSide.xPos][i] = startingSize;
			limitMap[AttachSide.zNeg][i] = 0;
			limitMap[AttachSide.zPos][i] = startingSize;
		}

		RangeLimits limits = new RangeLimits ();
		limits.x = new Vector2(0, startingSize);
		limits.z = new Vector2(0, startingSize);

		// Only decor tagged with this style and already unlocked at map.openedAt is used.
		var smallDecor = Item.GetAll<GenDecorData>().FindAll(x => x.size == 0 && x.tags.ContainsKey(visualType) && Player.checkProgress(x.unlock, map.openedAt));
		var bigTrash = Item.GetAll<GenDecorData>().FindAll(x => x.size > 0 && x.tags.ContainsKey(visualType) && Player.checkProgress(x.unlock, map.openedAt));
		var bigTrashSize = new List<int>();

		// Each big decor size s is stored as s and s+1, so a tile of size n can take decor of size
		// n or n-1, matching the filter below.
		foreach (var bt in bigTrash)
		{
			if (!bigTrashSize.Contains(bt.size)) bigTrashSize.Add(bt.size);
			if (!bigTrashSize.Contains(bt.size + 1)) bigTrashSize.Add(bt.size + 1);
		}

		var ruinsInside = new List<GameObject>();
		while (freespace > 0)
		{
			AttachSide strip = AttachSide.xNeg;
			Vector3 spawnPoint = Vector3.zero;
			// Sides are tried in order; a result of Vector3.zero from makeSolid means that side
			// had nothing to fill.
			for (int i = 0; i < 4; i++)
			{
				strip = (AttachSide)i;
				spawnPoint = makeSolid(limitMap[strip], limits.sRange(strip));
				if (spawnPoint != Vector3.zero) break;
			}

			if (spawnPoint == Vector3.zero)
			{
				strip = (AttachSide)Random.Range(0, 4);
				bool edging = true;
				// If one extent is over 1.25 times the other, the pick is limited to sides 0 and
				// 1, or to 2 and 3 in the reverse case.
				if (limits.z.y - limits.z.x > (limits.x.y - limits.x.x) * 1.25f) strip = (AttachSide)Random.Range(0, 2);
				else if (limits.x.y - limits.x.x > (limits.z.y - limits.z.x) * 1.25f) strip = (AttachSide)Random.Range(2, 4);
				else edging = false;

				startingSize = Random.Range(2,4);
				int startingPoint;
				// Without edging, 40% of starts may overhang the range's low end by up to size-1;
				// all other starts stay inside the range.
				if (Random.value > 0.6f && !edging)
				{
					startingPoint = Random.Range((int)limits.sRange(strip).x - startingSize + 1, (int)limits.sRange(strip).y);
				}
				else
				{
					startingPoint = Random.Range((int)limits.sRange(strip).x + 1, (int)limits.sRange(strip).y - startingSize);
				}
				
				spawnPoint = getActualPoint(limitMap[strip], startingPoint, startingSize);
			}

			
			// spawnPoint.z carries the tile size, not a coordinate; coordsFromSpawn gives the
			// local position.
			tile = getTile((int)spawnPoint.z);

			tiles.Add(tile);

			tile.transform.parent = parent.transform;
			Vector3 coords = coordsFromSpawn(spawnPoint, strip);
			tile.transform.localPosition = coords;

			trimShoreMap(limitMap, (int)spawnPoint.z, coords);

			// Grows the bounds to cover the new tile, which later strip picks and ranges read.
			limits.x.y = Mathf.Max(limits.x.y, coords.x + spawnPoint.z);
			limits.x.x = Mathf.Min(limits.x.x, coords.x);
			limits.z.y = Mathf.Max(limits.z.y, coords.z + spawnPoint.z);
			limits.z.x = Mathf.Min(limits.z.x, coords.z);



			if (Random.value > 0.6f && smallDecor.Count > 0)
			{
				GenDecorData dat = smallDecor[Random.Range(0, smallDecor.Count)];
				var prf = (GameObject)Instantiate(dat.prefab[Random.Range(0, dat.prefab.Length)]);
				prf.transform.parent = tile.transform;

				Vector3 prefPosition = new Vector3(0.5f, 0, 0.5f);

				// dat.side decides which axis gets the full random spread and which gets a fifth
				// of it; zero spreads both axes fully.
				if ((int)spawnPoint.z > 1)
				{
					if (dat.side >= 0) prefPosition.z += Random.value * (spawnPoint.z - 1);
					else prefPosition.z += Random.value * (spawnPoint.z - 1) * 0.2f;

					if (dat.side <= 0) prefPosition.x += Random.value * (spawnPoint.z - 1);
					else prefPosition.x += Random.value * (spawnPoint.z - 1) * 0.2f;
				}

				prf.transform.localPosition = prefPosition;
			}
			else if(bigTrashSize.Contains((int)spawnPoint.z) && Random.value > 0.7f)
			{
				var acceptable = bigTrash.FindAll(x => x.size == (int)spawnPoint.z || x.size == (int)spawnPoint.z - 1);
				var decor = acceptable[Random.Range(0, acceptable.Count)];
				var prf = (GameObject)Instantiate(decor.prefab[Random.Range(0, decor.prefab.Length)]);
				prf.transform.parent = tile.transform;
				prf.transform.localPosition = new Vector3(spawnPoint.z * 0.5f, 0, spawnPoint.z * 0.5f);

				// These pieces are later moved under the enemy's active state.
				ruinsInside.Add(prf);
			}

			freespace -= (int)(spawnPoint.z * spawnPoint.z);
		}

		/*Landmarks*/
		if (visualType == IslandStyle.normal || visualType == IslandStyle.military_ruins)
		{

			// Walls go only on sides without a connector, in shuffled order.
			List<AttachSide> enclosure = new List<AttachSide>();
			for (int i = 0; i < 4; i++)
			{
				AttachSide strip = (AttachSide)i;
				if (!wayPoints.Contains(strip)) enclosure.Add(strip);
			}

			var sidePoints = new List<AttachSide>();
			while(enclosure.Count > 0)
			{
				int side = Random.Range(0, enclosure.Count);
				sidePoints.Add(enclosure[side]);
				enclosure.RemoveAt(side);
			}

			multyWall(limitMap, limits, sidePoints, parent.gameObject, visualType == IslandStyle.military_ruins);
		}


		parent.attachPoints = new Dictionary<AttachSide, GameObject>();
		parent.altars = new List<Altar>();

		//Entry Points
		for (int i = 0; i < wayPoints.Count; i++)
		{
			// Connectors become entry tiles in list order, so index 0 is always the entry.
			AttachSide strip = wayPoints[i];


			Vector3 spawnPoint = makeEntrance(limitMap[strip], limits.sRange(strip));
			
			tile = getTile((int)spawnPoint.z);
			tile.transform.parent = parent.transform;

			Vector3 coords = coordsFromSpawn(spawnPoint, strip);
			tile.transform.localPosition = coords;
			
			trimShoreMap(limitMap, (int)spawnPoint.z, coords);
			
			limits.x.y = Mathf.Max(limits.x.y, coords.x + spawnPoint.z);
			limits.x.x = Mathf.Min(limits.x.x, coords.x);
			limits.z.y = Mathf.Max(limits.z.y, coords.z + spawnPoint.z);
			limits.z.x = Mathf.Min(limits.z.x, coords.z);
			
			parent.attachPoints[strip] = tile;

			GameObject feature;
			// The first connector's tile gets the goblin, and every later one gets an altar.
			if (i == 0)
			{
				feature = (GameObject)Instantiate(goblin);
			}
			else
			{
				feature = (GameObject)Instantiate(altar);
				var al = feature.GetComponent<Altar>();
				// Altar color comes from map only when map is set.
				if(map != null) al.color = map.randomColor;

				parent.altars.Add(al);
			}

			feature.transform.parent = tile.transform;
			feature.transform.localPosition = new Vector3(spawnPoint.z * 0.5f, 0, spawnPoint.z * 0.5f);

			if(i == 0)
			{
				MapEnemy enemy = feature.GetComponent<MapEnemy>();
				enemy.stopBounds = new Vector2(spawnPoint.z, spawnPoint.z);

				if(visualType != IslandStyle.village && visualType != IslandStyle.village_ruins && ruinsInside.Count > 0)
				{
					foreach(GameObject ruinPart in ruinsInside)
					{
						
						// The ruin's tile width, minus one, indexes ruins to find its defeated
						// counterpart.
						int ruinSize = (int)ruinPart.transform.parent.collider.bounds.size.x;
						GameObject defeated = (GameObject)Instantiate(ruins[ruinSize - 1]);

						// Setting parent keeps world position, so copying localPosition puts the
						// defeated piece at the same offset under defeatedState as the ruin has
						// under activeState.
						ruinPart.transform.parent = enemy.activeState.transform;
						defeated.transform.parent = enemy.defeatedState.transform;
						defeated.transform.localPosition = ruinPart.transform.localPosition;
					}
				}

				parent.enemy = enemy;
				// The enemy's reward chest sits in the defeated state and is registered as map
				// loot.
				var drop = ((GameObject)Instantiate(chest)).GetComponent<LootChest>();
				map.loot.Add(drop);
				drop.transform.parent = enemy.defeatedState.transform;
				drop.transform.localPosition = Vector3.zero;

				//Loot
				if(Random.value > 0.96f)
				{
					// 4% chance of 3 emeralds, otherwise 75 coins.
					drop.dropType = Loot.LootType.emerald;
					drop.dropCount = 3;
				}
				else
				{
					drop.dropType = Loot.LootType.coin;
					drop.dropCount = 75;
				}

			}
		}

		IslandGrid gridder = parent.GetComponent<IslandGrid>();
		if (gridder != null)
		{
			// Walled styles get a grid plus a default cloud; other styles get a cloud shaped by
			// the shore map and bounds.
			if (visualType == IslandStyle.normal || visualType == IslandStyle.military_ruins)
			{
				gridder.doGrid();
				gridder.doCloud(null, null);
			}
			else
			{
				gridder.doCloud(limitMap, limits);
			}
		}



		// generateMap reads these through getRestrict and isleCons when it places roads.
		parent.limitMap = limitMap;
		parent.isleCons = wayPoints;
		parent.limits = limits;
	}
}

/// <summary>
/// One link between islands: the road object, the altar that controls it and an optional key chest.
/// </summary>
[System.Serializable]
public class Road
{
	public Transform road;
	public Altar altar;
	public LootChest key;

	public Road()
	{
	}

	/// <summary>
	/// The link needs a key exactly when a key chest is attached.
	/// </summary>
	public bool needKey { 
		get {
			return(key != null);
		}
	}

	/// <summary>
	/// Setting the color paints the altar and, when present, the key chest.
	/// </summary>
	public Color color { 
		get {
			return altar.color;
		}
		set{
			altar.color = value;
			if (key != null) key.color = value;
		}
	}

	/// <summary>
	/// The altar's state wins when an altar exists; otherwise the road's active flag is read as on
	/// or off.
	/// </summary>
	public AltarState state { 
		get {
			if (altar != null) return altar.state;
			if (road.gameObject.activeSelf) return AltarState.on;
			return AltarState.off;
		}
		set {
			// Setting an unchanged state does nothing, and a road without a key cannot be switched
			// off.
			if (value == state || (value == AltarState.off && key == null)) return;
			if (altar != null) altar.state = value;
			// The road is shown only in the on state.
			road.gameObject.SetActive(value == AltarState.on);
		}
	}
}
