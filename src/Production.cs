using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The economy and the clock: building upgrades (one builder), barrack training, lab and mage tower
/// research, hero respawns, mines, storage limits and payments. Lives on the Static prefab, so its
/// static state survives scene loads; timings the profile does not hold are kept here.
/// </summary>
public class Production : MonoBehaviour
{
	public delegate void EventHandler();
	public delegate void BuildingEventHandler(PBuilding building);
	public delegate void UnitEventHandler(int id);
	public delegate void UnitPopEventHandler(PBarrack barrack, CityMeleeData unit);
	public delegate void ResourceEventHandler(ResourceType type, int newValue);

	public static Production instance;

	public static EventHandler onTick;
	public static UnitPopEventHandler onUnitPop;
	public static ResourceEventHandler onResourceChange;
	public static BuildingEventHandler onBuildingUpgradeDone;
	public static BuildingEventHandler onBuildingUpgradeStarted;
	public static UnitEventHandler onUnitUpgradeDone;

	// Price arrays hold one slot per resource type after None: Wood 0, Stone 1, Iron 2, Gold 3,
	// Gem 4, Token 5. Shorter arrays (the barrack's five slots) are read up to their length.
	const int slots = 6, gemSlot = 4;
	// Gem rates: one gem per started minute of waiting and per started ten missing resources.
	const float secondsPerGem = 60f, resourcesPerGem = 10f;

	class Task
	{
		public double end;
		public float duration;
		public Task(double end, float duration) { this.end = end; this.duration = duration; }
	}

	// Building upgrades (the builder's work) and production (barrack's current unit, lab and tower
	// research keyed by the building, hero respawn keyed by the PHero).
	static readonly Dictionary<PItem, Task> upgrades = new Dictionary<PItem, Task>();
	static readonly Dictionary<PItem, Task> tasks = new Dictionary<PItem, Task>();
	// Mines' fractions of a resource not yet produced whole.
	static readonly Dictionary<PMine, double> mineFractions = new Dictionary<PMine, double>();

	// Seconds on a Unix-based clock that advances with the engine's time.
	static double clock = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
	static double nextTick = clock + 1, lastTick = clock;

	#region Clock
	public static double currentTimestamp { get { return clock; } }

	void Awake()
	{
		// A second Static copy removes itself; the first one keeps the instance.
		if (instance != null)
			return;
		instance = this;
		// A game that starts anew keeps no work of an earlier one.
		upgrades.Clear();
		tasks.Clear();
		mineFractions.Clear();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Update()
	{
		if (instance != this)
			return;
		clock += Time.deltaTime;
		if (clock < nextTick)
			return;
		nextTick = Math.Floor(clock) + 1;
		Tick();
	}

	static void Tick()
	{
		Task t;
		foreach (var b in new List<PItem>(upgrades.Keys))
			if (upgrades.TryGetValue(b, out t) && t.end <= clock)
				FinishUpgrade(b as PBuilding);

		foreach (var k in new List<PItem>(tasks.Keys))
			while (tasks.TryGetValue(k, out t) && t.end <= clock)
			{
				if (k is PBarrack) PopUnit(k as PBarrack);
				else if (k is PHero) EndRespawn(k as PHero);
				else FinishResearch(k as PBuilding);
			}

		FillMines(clock - lastTick);
		lastTick = clock;

		if (onTick != null)
			onTick();
	}

	static float Left(Dictionary<PItem, Task> d, PItem k)
	{
		Task t;
		return k != null && d.TryGetValue(k, out t) ? (float)Math.Max(0, t.end - clock) : 0;
	}

	static float Duration(Dictionary<PItem, Task> d, PItem k)
	{
		Task t;
		return k != null && d.TryGetValue(k, out t) ? t.duration : 0;
	}

	static float Progress(Dictionary<PItem, Task> d, PItem k)
	{
		return Duration(d, k) - Left(d, k);
	}

	static void Begin(Dictionary<PItem, Task> d, PItem k, float minutes)
	{
		d[k] = new Task(clock + minutes * 60f, minutes * 60f);
	}
	#endregion

	#region Player's buildings
	public static PMageTower mageTower { get { return First(PItem.GetAll<PMageTower>()); } }
	public static PLab lab { get { return First(PItem.GetAll<PLab>()); } }
	public static List<PBarrack> barracks { get { return PItem.GetAll<PBarrack>(); } }

	static T First<T>(List<T> list) where T : class
	{
		return list.Count > 0 ? list[0] : null;
	}

	public static int availableBarracksAmount { get { return barracks.FindAll(b => b.level > 0).Count; } }

	// The castle keeps a plain PBuilding profile.
	public static int castleLevel
	{
		get
		{
			var castle = PItem.GetAll<PBuilding>().Find(b => b.id == (int)ID.Castle);
			return castle != null ? castle.level : 0;
		}
	}

	public static bool noArmy { get { return !barracks.Exists(b => b.units.Exists(s => s.amount > 0)); } }

	/// <summary>
	/// When the city opens: restarts the production the profile holds without a timer here, and
	/// shows the floating bars and mine notifications of the new scene's buildings.
	/// </summary>
	public static void InitialSetup()
	{
		foreach (var b in barracks)
			if (b.queue.Count > 0 && !tasks.ContainsKey(b))
				Begin(tasks, b, CityMelee(b.queue[0].id).hireTime);
		if (lab != null && lab.queuedUpgrade.Key != ID.None && !labIsBusy)
			Begin(tasks, lab, ResearchMinutes((int)lab.queuedUpgrade.Key));
		if (mageTower != null && mageTower.queuedUpgrade.Key != ID.None && !mageTowerIsBusy)
			Begin(tasks, mageTower, ResearchMinutes((int)mageTower.queuedUpgrade.Key));

		foreach (var b in new List<PItem>(upgrades.Keys))
			FloatingGUI.instance.RefreshBuildingProgress(b as PBuilding);
		foreach (var b in barracks)
			UpdateBarrackProgress(b);
		UpdateLabProgress();
		UpdateMageTowerProgress();
		foreach (var camp in PItem.GetAll<PHeroCamp>())
			if (tasks.ContainsKey(camp.hero))
				FloatingGUI.instance.RefreshProductionProgress(camp);
		foreach (var m in PItem.GetAll<PMine>())
			UpdateMineNotification(m);
	}
	#endregion

	#region Buildings
	public static bool BuildingIsCurrentlyUpgrading(PBuilding b)
	{
		return b != null && upgrades.ContainsKey(b);
	}

	public static bool BuildingInConstruction(PBuilding b)
	{
		return b.level == 0 && BuildingIsCurrentlyUpgrading(b);
	}

	public static bool BuildingIsCurrentlyBusy(PBuilding b)
	{
		var camp = b as PHeroCamp;
		return tasks.ContainsKey(camp != null ? (PItem)camp.hero : b);
	}

	// Next level exists and the castle is high enough for it; a building shown from its data alone
	// has nothing to upgrade.
	public static bool BuildingUpgradeIsAvailable(PBuilding b)
	{
		if (b == null) return false;
		var data = b.data as CityBuildingData;
		return b.level < data.maxLevel && data.levelReq[b.level] <= castleLevel;
	}

	public static PBuilding GetCurrentBuilderTask()
	{
		foreach (var b in upgrades.Keys)
			return b as PBuilding;
		return null;
	}

	public static float GetBuildingUpgradeTime(PBuilding b) { return Left(upgrades, b); }
	public static float GetBuildingUpgradeProgress(PBuilding b) { return Progress(upgrades, b); }
	public static float GetBuildingUpgradeDuration(PBuilding b) { return Duration(upgrades, b); }

	/// <summary>
	/// Starts building level + 1 (level 0: construction) once it is paid for.
	/// </summary>
	public static void UpgradeBuilding(PBuilding b)
	{
		Begin(upgrades, b, (b.data as CityBuildingData).buildingTime[b.level]);
		var cb = b.unit as CityBuilding;
		if (cb)
		{
			if (b.level == 0) cb.OnConstructionStarted();
			else cb.OnUpgradeStarted();
			FloatingGUI.instance.RefreshBuildingProgress(b);
		}
		if (onBuildingUpgradeStarted != null)
			onBuildingUpgradeStarted(b);
	}

	public static void CompleteBuildingUpgrade(PBuilding b)
	{
		if (BuildingIsCurrentlyUpgrading(b))
			FinishUpgrade(b);
	}

	/// <summary>
	/// Refunds the level's price. A cancelled construction leaves the city.
	/// </summary>
	public static void CancelBuildingUpgrade(PBuilding b)
	{
		if (!upgrades.Remove(b))
			return;
		AddToPlayer(ResourceDictionaryToArray((b.data as CityBuildingData).price[b.level]));
		var cb = b.unit as CityBuilding;
		if (!cb)
			return;
		cb.OnUpgradeCanceled();
		FloatingGUI.instance.HideBuildingProgress(b);
		if (b.level == 0)
		{
			PItem.all.Remove(b);
			GUIManager.instance.DeselectCurrentBuilding();
			GUIManager.instance.CleanUp(cb);
		}
	}

	static void FinishUpgrade(PBuilding b)
	{
		upgrades.Remove(b);
		b.level++;
		var cb = b.unit as CityBuilding;
		if (cb)
		{
			cb.level = b.level;
			if (b.level == 1) cb.OnConstructionFinished();
			else cb.OnUpgradeFinished();
			FloatingGUI.instance.HideBuildingProgress(b);
			FloatingGUI.instance.RefreshBuildingTitle(cb);
		}
		if (b is PStore)
		{
			GUIManager.instance.RefreshResourceBarsLimits();
			FloatingGUI.instance.SetMineWarnings((b as PStore).type);
		}
		if (onBuildingUpgradeDone != null)
			onBuildingUpgradeDone(b);
	}
	#endregion

	#region Barracks
	static CityMeleeData CityMelee(int id)
	{
		return Data.GetByID(id) as CityMeleeData;
	}

	public static int GetBarrackCapacity(PBarrack b)
	{
		return (b.data as BarrackData).capacity[b.level - 1];
	}

	// Room taken by trained and queued units.
	public static int GetBarrackUnitAmount(PBarrack b)
	{
		int room = 0;
		foreach (var s in b.units)
			room += s.amount * (CityMelee(s.id).data as MeleeData).hireRoom;
		foreach (var s in b.queue)
			room += s.amount * (CityMelee(s.id).data as MeleeData).hireRoom;
		return room;
	}

	public static float GetTotalTrainingTime(PBarrack b)
	{
		if (!tasks.ContainsKey(b))
			return 0;
		float time = Left(tasks, b) - CityMelee(b.queue[0].id).hireTime * 60f;
		foreach (var s in b.queue)
			time += s.amount * CityMelee(s.id).hireTime * 60f;
		return time;
	}

	public static float GetCurrentUnitProgress(PBuilding b) { return Progress(tasks, b); }
	public static float GetCurrentUnitTrainingTime(PBuilding b) { return Duration(tasks, b); }

	public static void UpdateBarrackProgress(PBarrack b)
	{
		if (b.queue.Count > 0)
			FloatingGUI.instance.RefreshProductionProgress(b);
	}

	/// <summary>
	/// Queues one unit (already paid for); the same kind ordered again joins the last stack.
	/// </summary>
	public void OrderUnit(PBarrack barrack, CityMeleeData unit)
	{
		var last = barrack.queue.Count > 0 ? barrack.queue[barrack.queue.Count - 1] : null;
		if (last != null && last.id == unit.ID)
			last.amount++;
		else
			barrack.queue.Add(new PUnitStack { id = unit.ID, amount = 1 });
		if (!tasks.ContainsKey(barrack))
			Begin(tasks, barrack, unit.hireTime);
		UpdateBarrackProgress(barrack);
	}

	/// <summary>
	/// Takes one unit of that kind off the queue, the latest first (the caller refunds it). When
	/// the unit in training goes, the next one starts.
	/// </summary>
	public void CancelUnit(PBarrack barrack, CityMeleeData unit)
	{
		int i = barrack.queue.FindLastIndex(s => s.id == unit.ID);
		if (i < 0)
			return;
		if (--barrack.queue[i].amount > 0)
			return;
		barrack.queue.RemoveAt(i);
		if (i > 0)
			return;
		if (barrack.queue.Count > 0)
		{
			Begin(tasks, barrack, CityMelee(barrack.queue[0].id).hireTime);
			UpdateBarrackProgress(barrack);
		}
		else
		{
			tasks.Remove(barrack);
			FloatingGUI.instance.HideBuildingProductionProgress(barrack);
		}
	}

	public void CompleteAllQueues(int barrackIndex)
	{
		var b = barracks[barrackIndex];
		while (b.queue.Count > 0)
			PopUnit(b);
	}

	// The unit in training joins the barrack's army; the next one starts when it ended.
	static void PopUnit(PBarrack b)
	{
		var head = b.queue[0];
		if (--head.amount == 0)
			b.queue.RemoveAt(0);
		var stack = b.units.Find(s => s.id == head.id);
		if (stack == null)
			b.units.Add(stack = new PUnitStack { id = head.id });
		stack.amount++;

		double end = tasks[b].end;
		tasks.Remove(b);
		if (b.queue.Count > 0)
		{
			float duration = CityMelee(b.queue[0].id).hireTime * 60f;
			tasks[b] = new Task(end + duration, duration);
		}

		var barrack = b.unit as Barrack;
		if (barrack)
			barrack.SmoothPopulateBarrack(head.id);
		if (onUnitPop != null)
			onUnitPop(b, CityMelee(head.id));
		if (b.queue.Count > 0)
			UpdateBarrackProgress(b);
		else
			FloatingGUI.instance.HideBuildingProductionProgress(b);
	}
	#endregion

	#region Research
	public static bool labIsBusy { get { return lab != null && tasks.ContainsKey(lab); } }
	public static bool mageTowerIsBusy { get { return mageTower != null && tasks.ContainsKey(mageTower); } }

	public static float GetUnitUpgradeTime(PLab lab) { return Left(tasks, lab); }
	public static float GetUnitUpgradeProgress(PBuilding b) { return Progress(tasks, b); }
	public static float GetUnitUpgradeDuration(PBuilding b) { return Duration(tasks, b); }
	public static float GetSpellUpgradeTime(PMageTower mt) { return Left(tasks, mt); }
	public static float GetSpellUpgradeProgress(PBuilding b) { return Progress(tasks, b); }
	public static float GetSpellUpgradeDuration(PBuilding b) { return Duration(tasks, b); }

	// Research of the next level takes that level's building time.
	static int ResearchMinutes(int id)
	{
		return (Data.GetByID(id) as CityUnitData).buildingTime[PPlayer.getLevel(id)];
	}

	public static void UpdateLabProgress()
	{
		if (labIsBusy)
			FloatingGUI.instance.RefreshProductionProgress(lab);
	}

	public static void UpdateMageTowerProgress()
	{
		if (mageTowerIsBusy)
			FloatingGUI.instance.RefreshProductionProgress(mageTower);
	}

	/// <summary>
	/// Starts researching the unit's next level in the lab (already paid for).
	/// </summary>
	public void UpgradeUnit(CityMeleeData unit)
	{
		lab.queuedUpgrade = new KeyValuePair<ID, int>((ID)unit.ID, PPlayer.getLevel(unit.ID) + 1);
		Begin(tasks, lab, ResearchMinutes(unit.ID));
		UpdateLabProgress();
	}

	public void Upgrade(CitySpellData spell)
	{
		mageTower.queuedUpgrade = new KeyValuePair<ID, int>((ID)spell.ID, PPlayer.getLevel(spell.ID) + 1);
		Begin(tasks, mageTower, ResearchMinutes(spell.ID));
		UpdateMageTowerProgress();
	}

	public static void CompleteUnitUpgrade()
	{
		if (labIsBusy)
			FinishResearch(lab);
	}

	public static void CompleteSpellUpgrade()
	{
		if (mageTowerIsBusy)
			FinishResearch(mageTower);
	}

	// The lab's or tower's queued unit or spell gains its level.
	static void FinishResearch(PBuilding b)
	{
		var lab = b as PLab;
		var tower = b as PMageTower;
		int id = (int)(lab != null ? lab.queuedUpgrade.Key : tower.queuedUpgrade.Key);
		if (lab != null) lab.queuedUpgrade = new KeyValuePair<ID, int>();
		else tower.queuedUpgrade = new KeyValuePair<ID, int>();
		tasks.Remove(b);
		PPlayer.setLevel(id, PPlayer.getLevel(id) + 1);
		FloatingGUI.instance.HideBuildingProductionProgress(b);
		if (onUnitUpgradeDone != null)
			onUnitUpgradeDone(id);
	}
	#endregion

	#region Heroes
	/// <summary>
	/// A fallen hero comes back after the building time of its level.
	/// </summary>
	public void HeroRespawn(PHero hero)
	{
		Begin(tasks, hero, (hero.data as CityUnitData).buildingTime[hero.level]);
	}

	public static float GetHeroRespawnTime(PHeroCamp camp) { return Left(tasks, camp.hero); }
	public static float GetHeroRespawnProgress(PBuilding b) { return Progress(tasks, (b as PHeroCamp).hero); }
	public static float GetHeroRespawnDuration(PBuilding b) { return Duration(tasks, (b as PHeroCamp).hero); }

	public static void CompleteHeroRespawn(PHeroCamp camp)
	{
		EndRespawn(camp.hero);
	}

	static void EndRespawn(PHero hero)
	{
		tasks.Remove(hero);
		var camp = PItem.GetAll<PHeroCamp>().Find(c => c.hero == hero);
		if (camp != null)
			FloatingGUI.instance.HideBuildingProductionProgress(camp);
	}
	#endregion

	#region Resources
	/// <summary>
	/// Sum of the built storages' capacity per resource; a resource no storage keeps is unlimited.
	/// </summary>
	public static Dictionary<ResourceType, int> resourceLimits
	{
		get
		{
			var limits = new Dictionary<ResourceType, int>();
			foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
				limits[type] = Item.GetAll<StorageData>().Exists(s => s.resorceType == type) ? 0 : int.MaxValue;
			foreach (var store in PItem.GetAll<PStore>())
				if (store.level > 0)
					limits[store.type] += (store.data as StorageData).capacity[store.level - 1];
			return limits;
		}
	}

	public static bool ResourceIsOverloaded(ResourceType type)
	{
		return PPlayer.resources[type] >= resourceLimits[type];
	}

	/// <summary>
	/// Adds (or with a negative amount takes) resources; gains stop at the storage limit.
	/// </summary>
	public static void AddToPlayer(ResourceType type, int amount)
	{
		int value = PPlayer.resources[type] + amount;
		if (amount > 0)
			value = Mathf.Min(value, Mathf.Max(resourceLimits[type], PPlayer.resources[type]));
		PPlayer.resources[type] = value;
		if (onResourceChange != null)
			onResourceChange(type, value);
		FloatingGUI.instance.SetMineWarnings(type);
		// The storages of that resource show the new fill.
		foreach (var store in Store.storeList)
			if (store.type == type)
				store.RefreshGoodAmount();
	}

	public static void AddToPlayer(int[] resources)
	{
		for (int i = 0; i < resources.Length; i++)
			if (resources[i] != 0)
				AddToPlayer((ResourceType)(i + 1), resources[i]);
	}

	public static int[] ResourceDictionaryToArray(EnumDictionary price)
	{
		var array = new int[slots];
		for (int i = 0; i < slots; i++)
			array[i] = price[(ResourceType)(i + 1)];
		return array;
	}

	public static int[] ResourceDictionaryToArray(Dictionary<ResourceType, int> resources)
	{
		var array = new int[slots];
		foreach (var pair in resources)
			if (pair.Key != ResourceType.None)
				array[(int)pair.Key - 1] = pair.Value;
		return array;
	}

	public static int GetTimeGemPrice(float seconds)
	{
		return Mathf.Max(0, Mathf.CeilToInt(seconds / secondsPerGem));
	}

	// Built mines produce resourceRate a minute.
	static void FillMines(double seconds)
	{
		foreach (var m in PItem.GetAll<PMine>())
		{
			if (m.level < 1)
				continue;
			double fraction;
			mineFractions.TryGetValue(m, out fraction);
			fraction += (m.data as MineData).resourceRate[m.level - 1] * seconds / 60.0;
			int whole = (int)fraction;
			mineFractions[m] = fraction - whole;
			if (whole <= 0)
				continue;
			m.resourceAmount += whole;
			if (!BuildingIsCurrentlyUpgrading(m))
				UpdateMineNotification(m);
		}
	}

	public static void UpdateMineNotification(PMine m)
	{
		if (m.resourceAmount > 0)
			FloatingGUI.instance.ShowMineNotification(m);
	}

	/// <summary>
	/// Moves what the storage can take from the mine to the player; returns that amount.
	/// </summary>
	public static int ReceiveResources(PMine mine)
	{
		if (mine == null)
			return 0;
		int amount = Mathf.Min(mine.resourceAmount, Mathf.Max(0, resourceLimits[mine.type] - PPlayer.resources[mine.type]));
		mine.resourceAmount -= amount;
		AddToPlayer(mine.type, amount);
		if (mine.resourceAmount == 0)
			FloatingGUI.instance.HideMineNotification(mine);
		return amount;
	}
	#endregion

	#region Payment
	static void Call(EventHandler handler)
	{
		if (handler != null)
			handler();
	}

	static int[] Missing(int[] price)
	{
		var missing = new int[price.Length];
		for (int i = 0; i < price.Length; i++)
			missing[i] = Mathf.Max(0, price[i] - PPlayer.resources[(ResourceType)(i + 1)]);
		return missing;
	}

	// Gems that buy the missing resources; missing gems cannot be bought.
	static int ResourceGemPrice(int[] missing)
	{
		int gems = 0;
		for (int i = 0; i < missing.Length; i++)
			if (i != gemSlot)
				gems += Mathf.CeilToInt(missing[i] / resourcesPerGem);
		return gems;
	}

	/// <summary>
	/// Takes the price, with the missing part bought for extraGems; false when gems are short.
	/// </summary>
	static bool Charge(int[] price, int extraGems)
	{
		int gems = extraGems + (price.Length > gemSlot ? price[gemSlot] : 0);
		if (PPlayer.resources[ResourceType.Gem] < gems)
			return false;
		for (int i = 0; i < price.Length; i++)
			if (i != gemSlot && price[i] > 0)
				AddToPlayer((ResourceType)(i + 1), -Mathf.Min(price[i], PPlayer.resources[(ResourceType)(i + 1)]));
		if (gems > 0)
			AddToPlayer(ResourceType.Gem, -gems);
		return true;
	}

	// Confirming a popup the player cannot afford cancels and offers the bank.
	static void ChargeOrShop(int[] price, int gems, EventHandler onPaid, EventHandler onCancel)
	{
		if (Charge(price, gems))
		{
			onPaid();
			return;
		}
		Call(onCancel);
		PopupGUI.instance.ShowShopTransition();
	}

	public void Pay(EnumDictionary price, EventHandler onConfirm)
	{
		Pay(ResourceDictionaryToArray(price), onConfirm, null);
	}

	public void Pay(int[] price, EventHandler onConfirm, EventHandler onCancel)
	{
		Pay(price, 0, onConfirm, onCancel, null);
	}

	/// <summary>
	/// Gems for time seconds of waiting; callers repeat it every tick so the price follows the
	/// time. Nothing left to pay confirms at once.
	/// </summary>
	public void Pay(float time, EventHandler onConfirm, EventHandler onCancel, bool prevProduction)
	{
		int gems = GetTimeGemPrice(time);
		if (gems == 0)
		{
			PopupGUI.instance.HidePopup();
			Call(onConfirm);
			return;
		}
		PopupGUI.instance.ShowTimeShortage(gems,
			() => ChargeOrShop(new int[slots], gems, () => Call(onConfirm), onCancel),
			() => Call(onCancel), prevProduction);
	}

	/// <summary>
	/// Pays the price at once when the player has it and nothing (time seconds of other work)
	/// blocks it, and returns false: nothing is pending. Otherwise shows the shortage popup and
	/// returns true; its confirm buys the missing resources and the blocking time with gems,
	/// completes the previous work, pays and confirms.
	/// </summary>
	public bool Pay(int[] price, float time, EventHandler onConfirm, EventHandler onCancel, EventHandler onCompletePrevious)
	{
		int[] missing = Missing(price);
		bool lacking = Array.Exists(missing, m => m > 0);
		if (time <= 0 && !lacking)
		{
			Charge(price, 0);
			Call(onConfirm);
			return false;
		}

		int gems = ResourceGemPrice(missing) + GetTimeGemPrice(time);
		PopupGUI.EventHandler confirm = () => ChargeOrShop(price, gems, () =>
		{
			if (time > 0)
				Call(onCompletePrevious);
			Call(onConfirm);
		}, onCancel);
		PopupGUI.EventHandler cancel = () => Call(onCancel);

		if (!lacking)
			PopupGUI.instance.ShowTimeShortage(gems, confirm, cancel, true);
		else if (time > 0)
			PopupGUI.instance.ShowResourceAndTimeShortage(gems, missing, confirm, cancel);
		else
			PopupGUI.instance.ShowResourceShortage(gems, missing, confirm, cancel);
		return true;
	}
	#endregion
}
