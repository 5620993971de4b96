/*
 * Runs battle units. Awake adopts scene units, subscribes each DamageDealer to onHpRanOut, levels
 * defender soldiers and applies stat overrides, and AttachUnitScript subscribes spawned units the
 * same way. Every death goes through onHpRanOutHandler, which credits loot, respawns heroes,
 * counts victims in the player's stacks and removes the unit. It then either ends the battle
 * through OnAllDie or applies side effects: attackers retarget after a wall falls, and a fallen
 * defender adds mana and hero experience.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BattleUManager : UnitManager
{
	public delegate void AllDieHandler(bool victory);
	public AllDieHandler OnAllDie;

	public delegate void ManaEventHandler(int count);
	public ManaEventHandler onManaChanged;
	
	public UnitStatOverride overrides;

	public int[] spellSpawnCount;

	/// <summary>
	/// Deaths counted per pData id; a hero's entry is set to 0 rather than counted.
	/// </summary>
	public Dictionary<int,int> victims = new Dictionary<int, int> ();
	/// <summary>
	/// Init seeds a zero for every player resource type so the += in the death handler finds its
	/// key. Dictionary.Add throws on an existing key, so Init must run only once per instance.
	/// </summary>
	public Dictionary<ResourceType,int> resourcesLoot = new Dictionary<ResourceType,int>();

	int _mana;
	public int mana {
		get { return _mana; }
		set { _mana = value; if(onManaChanged!=null)onManaChanged(_mana); }
	}

	public void Init(){
		foreach (KeyValuePair<ResourceType,int> p in PPlayer.resources) {
			resourcesLoot.Add (p.Key, 0);
		}
		if (Production.mageTower != null) {
			spellSpawnCount = new int[Production.mageTower.availableSpells.Length];
		}
	}
	
	public override void Awake(){
		base.Awake();

		Init ();

		if(overrides != null)overrides.init();
		// Defender soldiers get level unlockedEpisode + 1, capped at their maxLevel: episode 2
		// gives 3, or 2 if maxLevel is 2.
		int pLvl = Player.unlockedEpisode + 1;
		foreach(Unit ent in units){
			DamageDealer script = ent as DamageDealer;
			if(script != null ) {
				script.onHpRanOut+=onHpRanOutHandler;
				if(script.team == UnitTeam.Defenders && script.data.group == UnitGroup.Soldier){
					script.level = Mathf.Min(pLvl,script.data.maxLevel);
				}
			}
			if(overrides!=null && overrides.takeOver.ContainsKey((ID)ent.data.getID())){
				ent.data = (UnitData)overrides.takeOver[(ID)ent.data.getID()];
			}
		}
	}

	public override Unit AttachUnitScript(GameObject entObject, IUnitData entData){
		Unit script = entObject.GetComponent<Unit>();
		if (script == null) {
			if(entData as UnitData){
				if(entData is RangerData){
					script=entObject.AddComponent<Archer>();
				} else if(entData is MeleeData){
					script=entObject.AddComponent<Attacker>();
				} else if(entData is WallData){
					script=entObject.AddComponent<Wall>();
				} else if(entData is TowerData){
					script=entObject.AddComponent<Tower>();
				} else if(entData is BuildingData){
					if((entData as BuildingData).group == UnitGroup.Loot){
						script=entObject.AddComponent<LootableBuilding>();
					} else {
						script=entObject.AddComponent<BattleBuilding>();
					}
				} else {
					script=entObject.AddComponent<DamageDealer>();
				}
			} else if(entData as SpellData) {
				if(entData is SpellRangedData){
					script=entObject.AddComponent<RangedSpell>();
				} else {
					script=entObject.AddComponent<Spell>();
				}
			}
		}
		DamageDealer dScript = script as DamageDealer;
		if (dScript != null) {
			dScript.onHpRanOut+=onHpRanOutHandler;
		}
		return script;
	}

	public override void AttachObjects(Unit unit){
		BattleBuilding bb = unit as BattleBuilding;
		if (bb != null) {
			IslandData island = Item.GetAll<IslandData>().Find(x => x.size == bb.data.islandSize);
			if (island != null){
				GameObject island_obj = Instantiate(island.prefab) as GameObject;
				island_obj.name = island_obj.name.Replace("(Clone)", string.Empty);
				
				unit.transform.parent = island_obj.transform;
				unit.transform.localPosition = unit.transform.position;
			}
		}
	}


	private void onHpRanOutHandler(DamageDealer unit){
		// Unsubscribing first means each unit is handled once, even if its HP runs out again.
		unit.onHpRanOut-=onHpRanOutHandler;
		if(unit.team == UnitTeam.Defenders && unit as Attacker != null){
			Attacker attacker = unit as Attacker;
			if(attacker.resourceType != ResourceType.None && attacker.amount > 0){
				PPlayer.resources[attacker.resourceType]+=attacker.amount;
				resourcesLoot[attacker.resourceType]+=attacker.amount;
				GUIManager.instance.SpawnResourceParticles(attacker.transform.position,attacker.amount,attacker.resourceType);
				GUIManager.instance.UpdateLoot();
			}
		}

		if(unit.pData as PHero != null){
			Production.instance.HeroRespawn(unit.pData as PHero);
			victims[unit.pData.id]=0;
		}

		// The kill happens before the end checks, so GetEnemies no longer sees this unit.
		kill(unit);
		PUnitStack unitStack = unit.pData as PUnitStack;
		if (unitStack != null) {
			unitStack.amount--;

			if(!victims.ContainsKey(unitStack.id)){
				victims[unitStack.id]=0;
			}
			victims[unitStack.id]++;
		}
		// Defeat needs three things: an attacker died, no barrack stack has an amount above 0, and
		// GetEnemies(Defenders) finds no attacker left on the field. Victory below needs a
		// defender death with no non-wall defender remaining, so standing walls never hold off
		// victory.
		if (unit.team == UnitTeam.Attackers) {
			if(PItem.GetAll<PBarrack>().FindAll(delegate(PBarrack barrack) {
				return barrack.units.FindAll(delegate(PUnitStack stack) {
					return stack.amount>0;
				}).Count != 0;
			}).Count == 0 && GetEnemies(UnitTeam.Defenders).Count == 0 ){
				if(OnAllDie!=null)OnAllDie(false);
				return;
			}
		} else {
			if(GetEnemies(UnitTeam.Attackers).Count==0){
				if(OnAllDie!=null)OnAllDie(true);
				return;
			} 
		}
		// Any attacker aimed at a wall searches again, not only those aimed at the fallen one.
		if(unit.data as WallData){
			List<Attacker> enemyAttackers = GetEnemies(unit.team).FindAll(x=>x as Attacker).ConvertAll<Attacker>(x=>(Attacker)x);
			foreach(Attacker enemy in enemyAttackers){
				if(enemy.target as Wall){
					enemy.SearchTarget();
				}
			}
		}
		else if(unit.team == UnitTeam.Defenders){
			// A building gives 3 mana and other defenders give 1. The same amount is split among
			// attacking heroes with integer division: 3 over 2 heroes gives 1 each, and 1 over 2
			// gives 0. With no heroes the loop never divides.
			int manaScore = unit.data as BuildingData != null ? 3 : 1;
			mana += manaScore;
			GUIManager.instance.SpawnManaParticle(unit.transform.position,manaScore);
			
			List<DamageDealer> heroes = GetEnemies(unit.team).FindAll(x=>x.pData is PHero);
			foreach(DamageDealer hero in heroes){
				PHero pHero = hero.pData as PHero;
				pHero.curExp+= manaScore/heroes.Count;
			}


		}
	}

	/// <summary>
	/// Furniture gets an empty list, Defenders get attackers, and any other team gets defenders;
	/// walls are left out in every case.
	/// </summary>
	public List<DamageDealer> GetEnemies(UnitTeam team){
		List<DamageDealer> enemiesList = new List<DamageDealer> ();
		if (team == UnitTeam.Furniture) {
			return enemiesList;
		}
		UnitTeam searchFor = UnitTeam.Defenders;
		if (team == UnitTeam.Defenders) {
			searchFor = UnitTeam.Attackers;
		} else if(team == UnitTeam.Furniture){
			return enemiesList;
		}
	
		foreach(Unit ent in units){
			DamageDealer script = ent as DamageDealer;
			if(script != null && script.team == searchFor && script.data as WallData == null){
				enemiesList.Add(script);
			}
		}
		return enemiesList;
	}

	/// <summary>
	/// Unlike GetEnemies, this keeps walls.
	/// </summary>
	public List<DamageDealer> getUnitsByTeam(UnitTeam team){
		List<DamageDealer> teamUnits = new List<DamageDealer> ();
		foreach(Unit ent in units){
			DamageDealer script = ent as DamageDealer;
			if(script != null && script.team == team){
				teamUnits.Add(script);
			}
		}
		return teamUnits;
	}

	
	/// <summary>
	/// OnDeath runs while the unit is still registered and its object is not yet destroyed.
	/// </summary>
	public override void kill(Unit unit){
		DamageDealer script = unit as DamageDealer;
		if (script != null) {
			script.OnDeath();
		}
		base.kill(unit);
	}

	void AddToCasualties (int barrackIndex, UnitType ut){
	}
	
	public void CommitCasualties (){
	}
}
