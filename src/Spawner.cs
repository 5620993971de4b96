/*
 * Places units where the player taps in battle. Awake installs OnClick as the main camera's
 * preClick, and SetSpawnProp picks what the next tap spawns and shows or hides the placement area.
 * OnClick raycasts against ground and water: spells need ground, while barracks and hero boats
 * need water. Any other hit shows a wrong-place warning. A placed boat resets the spawn type and
 * fires the static onBarracksSpawn, which OnDestroy clears.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
	public delegate void BarracksSpawn();

	private BattleUManager uManager;
	private SpawnType spawnType;
	private int spawnId;

	public static BarracksSpawn onBarracksSpawn;

	LayerMask spawnMask;

	void Awake()
	{
		uManager = Static.instance.uManager as BattleUManager;
		// Ground and water are combined so that one raycast finds either surface, and the branches
		// below tell them apart.
		spawnMask |= LayersManager.groundMask;
		spawnMask |= LayersManager.waterMask;

		Static.instance.MainCamera.preClick = OnClick;
	}

	void OnClick()
	{
		var clickRay = camera.ScreenPointToRay(Input.mousePosition);

		RaycastHit hit;
		Physics.Raycast(clickRay, out hit, 500, spawnMask);

		// With no hit, hit.collider is null, so every active branch falls through to the warning.
		Vector3 coords = hit.point;

		// With spawnType None no branch matches, and the tap does nothing.
		if (spawnType == SpawnType.Magic)
		{
			if (hit.collider && LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.groundMask))
			{
				SpawnSpell(coords);
			}
			else
			{
				TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
			}
		}

		if (spawnType == SpawnType.Barracks)
		{
			if (hit.collider && LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.waterMask))
			{
				SpawnBarrack(coords);
			}
			else
			{
				TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
			}
		}

		if (spawnType == SpawnType.Hero)
		{
			if (hit.collider && LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.waterMask))
			{
				SpawnHero(coords);
			}
			else
			{
				TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
			}
		}
	}

	void SpawnBarrack(Vector3 coords)
	{
		// spawnId is an index into the player's barracks list, and an index past the end spawns
		// nothing.
		var barracksList = PItem.GetAll<PBarrack>();
		if (spawnId >= barracksList.Count)
		{
			return;
		}
		var data = barracksList[spawnId];

		GameObject boat = null;
		var boatList = Item.GetAll<IslandData>();
		// The boat model is the size-4 ice island prefab; without one, nothing is spawned and the
		// spawn type stays as it is.
		var island = boatList.Find(x => x.size == 4 && x.type == IslandData.TileType.Ice);

		if (island == null)
		{
			return;
		}
		boat = Instantiate(island.prefab) as GameObject;
		boat.transform.position = coords;
		var boatComp = boat.AddComponent<Boat>();
		boatComp.barrack = data;
		boatComp.size = 4;
		HighlightArea.instance.Hide();

		if (Spawner.onBarracksSpawn != null)
		{
			Spawner.onBarracksSpawn();
		}

		// Resetting to None means each selection places one boat, and the next placement needs
		// another SetSpawnProp.
		spawnType = SpawnType.None;
	}

	void SpawnSpell(Vector3 coords)
	{
		var spellList = Item.GetAll<CitySpellData>();
		// Here spawnId is a spell ID. It must exist in the spell data and in the mage tower's
		// available list, whose index selects this battle's cast counter.
		var citySpell = spellList.Find(x => x.ID == spawnId);
		var spellsIndex = System.Array.IndexOf(Production.mageTower.availableSpells, spawnId);
		if (citySpell == null || spellsIndex < 0)
		{
			return;
		}
		var level = PPlayer.getLevel(citySpell.ID);
		// Each cast raises the cost: with manaReq 10, delta 5 and two earlier casts, manaTax is 10
		// + 2*5 = 20.
		var manaTax = citySpell.spell.manaReq + uManager.spellSpawnCount[spellsIndex] * citySpell.spell.delta;

		if (uManager.mana < manaTax)
		{
			GUIManager.instance.NoManaMessage();
		}
		else
		{
			// spawnType is not reset here, so further taps keep casting while mana lasts.
			var spell = uManager.spawn(citySpell.spell, level, false, true) as Spell;
			uManager.spellSpawnCount[spellsIndex]++;
			uManager.mana -= manaTax;
			spell.transform.position = coords;
		}
	}

	void SpawnHero(Vector3 coords)
	{
		var heroList = PItem.GetAll<PHeroCamp>();
		if (spawnId >= heroList.Count)
		{
			return;
		}
		var data = heroList[spawnId];

		var boatList = Item.GetAll<IslandData>();
		// Heroes ride the size-2 ice island and still fire onBarracksSpawn, so tutorial steps
		// waiting on it also finish when a hero is placed.
		var island = boatList.Find(x => x.size == 2 && x.type == IslandData.TileType.Ice);

		if (island == null)
		{
			return;
		}

		GameObject boat = Instantiate(island.prefab) as GameObject;
		boat.transform.position = coords;
		var boatComp = boat.AddComponent<Boat>();
		boatComp.barrack = data;
		boatComp.size = 2;
		HighlightArea.instance.Hide();

		if (Spawner.onBarracksSpawn != null)
		{
			Spawner.onBarracksSpawn();
		}

		spawnType = SpawnType.None;
	}

	void OnTap(Vector3 coords)
	{

	}

	/// <summary>
	/// id is a list index for Barracks and Hero but a spell ID for Magic.
	/// </summary>
	public void SetSpawnProp(SpawnType type, int id)
	{
		spawnType = type;
		spawnId = id;

		if (spawnType == SpawnType.Barracks || spawnType == SpawnType.Hero)
		{
			HighlightArea.instance.Show();
		}
		else
		{
			HighlightArea.instance.Hide();
		}
	}

	void OnDestroy()
	{
		// Clearing the static event drops every subscriber, including waiting tutorial steps, when
		// this spawner is destroyed.
		Spawner.onBarracksSpawn = null;
	}
}
