/*
 * Keeps pools of floating UI elements (healthbars, mine notifications, upgrade and production
 * progress bars, floating numbers and building titles), plus one construction menu and one
 * pointer, all reached through the static instance. Each kind has a FloatingGroup with its prefab,
 * a list of every element created for it and a binds map from the owning MonoBehaviour to its
 * element. Show and refresh methods first look up the bound element; failing that, they reuse an
 * inactive element from the list or instantiate a new one, then bind and configure it. Elements go
 * back to the pool by being deactivated and unbound, mostly through the onDeactivate callbacks
 * wired here. A level load unbinds and deactivates everything.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloatingGUI : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before the component wakes and after it
	/// is destroyed.
	/// </summary>
	public static FloatingGUI instance;
	[SerializeField] public Transform floatingElementsNode;
	[SerializeField] private Transform overlayFloatingElementsNode;
	[SerializeField] private Transform buildingTitlePrefab;
	[SerializeField] private Transform progressbarPrefab;
	[SerializeField] private Transform productionPrefab;
	[SerializeField] private Transform healthbarPrefab;
	[SerializeField] private Transform notificationPrefab;
	[SerializeField] private Transform numberPrefab;
	[SerializeField] private Transform constructionPrefab;
	[SerializeField] private Transform pointer;

	private FloatingGroup buildingTitleGroup;
	private FloatingGroup progressbarGroup;
	private FloatingGroup productionGroup;
	private FloatingGroup healthbarGroup;
	private FloatingGroup notificationGroup;
	private FloatingGroup numberGroup;
	
	/// <summary>
	/// ClearAllBinds resets each group through this list, so a new group must also be added here or
	/// its elements survive level loads.
	/// </summary>
	private readonly List<FloatingGroup> floatingGroups = new List<FloatingGroup>();
	public FloatingConstructionMenu constructionMenuInstance;
	public FloatingPointer pointerInstance;

	/// <summary>
	/// Last overload state seen per resource type; a missing key is handled as "never warned".
	/// </summary>
	private Dictionary<ResourceType, bool> warningsMemory = new Dictionary<ResourceType, bool>();

	private void Awake()
	{
		instance = this;

		
		// create idle groups

		progressbarGroup = new FloatingGroup(progressbarPrefab);
		productionGroup = new FloatingGroup(productionPrefab);
		healthbarGroup = new FloatingGroup(healthbarPrefab);
		notificationGroup = new FloatingGroup(notificationPrefab);
		numberGroup = new FloatingGroup(numberPrefab);
		buildingTitleGroup = new FloatingGroup(buildingTitlePrefab);
		
		floatingGroups.Add(progressbarGroup);
		floatingGroups.Add(productionGroup);
		floatingGroups.Add(healthbarGroup);
		floatingGroups.Add(notificationGroup);
		floatingGroups.Add(numberGroup);
		floatingGroups.Add(buildingTitleGroup);
		
		// Both need floatingElementsNode and overlayFloatingElementsNode set in the inspector;
		// each creates its single instance and hides it at once.
		InitializeConstructionMenu();
		InitializePointer();
	}
	
	private void OnDestroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// Runs after a scene load: hides the pointer, then drops every bind and hides the construction
	/// menu, so no element points at objects from the old scene.
	/// </summary>
	private void OnLevelWasLoaded()
	{
		instance.HidePointer();
		ClearAllBinds();
	}
	
	private void ClearAllBinds()
	{
		foreach (FloatingGroup fg in floatingGroups)
		{
			ClearBinds(fg);
		}
		HideConstructionMenu();
	}
	
	private void ClearBinds(FloatingGroup fg)
	{
		// Only the binds are emptied; the elements stay in the list and become reusable once
		// deactivated below.
		fg.binds.Clear();
		foreach (FloatingElement element in fg.list)
		{
			NGUITools.SetActive(element.gameObject, false);
		}
	}
	
	// ===========================================================================
	// floating elements
	// ===========================================================================
	
	private FloatingElement GetElement(FloatingGroup fg)
	{
		// Any inactive element counts as free; elements are never destroyed, so the list only
		// grows to the peak number shown at once.
		FloatingElement fe = fg.list.Find(fe1 => (!fe1.gameObject.activeSelf));
		if (fe == null)
		{
			// Reparenting keeps the world transform, so the local scale is reset to one
			// afterwards.
			Transform t = Instantiate(fg.prefab) as Transform;
			fe = t.GetComponent<FloatingElement>();
			t.parent = floatingElementsNode;
			t.localScale = Vector3.one;
			fg.list.Add(fe);
		}
		else
		{
			// A reused element still carries its previous owner's settings, so every caller
			// rebinds and reconfigures it.
			fe.gameObject.SetActive(true);
		}
		return fe;
	}
	
	private FloatingElement GetElement(FloatingGroup fg, MonoBehaviour mb)
	{
		// A null owner yields null, so callers fall through to taking a fresh element.
		if (mb == null) return null;
		
		FloatingElement fe;
		// TryGetValue leaves fe null when the owner has no bound element.
		fg.binds.TryGetValue(mb, out fe);
		return fe;
	}
	
	private void BindElement(FloatingGroup fg, FloatingElement fe, MonoBehaviour mb)
	{
		if (mb == null) return;
		
		// One element per owner; replacing a bind does not deactivate the element that was bound
		// before.
		if (fg.binds.ContainsKey(mb))
		{
			fg.binds[mb] = fe;
		}
		else
		{
			fg.binds.Add(mb, fe);
		}
	}
	
	private void PoolElement(FloatingGroup fg, MonoBehaviour mb)
	{
		// Deactivating and unbinding together return the element to the pool; an owner without a
		// bind is ignored.
		if (fg.binds.ContainsKey(mb))
		{
			fg.binds[mb].gameObject.SetActive(false);
			fg.binds.Remove(mb);
		}
	}
	
	/// <summary>
	/// For unbound elements such as numbers, deactivation alone frees them.
	/// </summary>
	private void PoolElement(FloatingGroup fg, FloatingElement fe)
	{
		fe.gameObject.SetActive(false);
	}
	
	// ===========================================================================
	// healthbar
	// ===========================================================================
	
	// subscription for damage dealer events
	public void DispatchHealtbar(DamageDealer dd)
	{
		// No bar is created here; the first HP change creates it lazily in RefreshHealthbar.
		dd.onHpChanged += RefreshHealthbar;
		dd.onHpRanOut += RetriveHealthbar;
	}
	
	public void RetriveHealthbar(DamageDealer dd)
	{
		PoolElement(healthbarGroup, dd);
	}
	
	private void RefreshHealthbar(DamageDealer dd)
	{
		if (dd.data == null) return;
		// Full or negative HP shows nothing: with maxHP[idx] 100, HP 100 returns early, while HP
		// 80 creates or refreshes the bar.
		if (dd.HP == dd.data.maxHP[dd.idx] || dd.HP < 0) return;
		
		Healthbar heathbar = GetElement(healthbarGroup, dd) as Healthbar;
		// Unity's bool conversion of the component, false when no bar is bound yet.
		if (!heathbar)
		{
			heathbar = GetElement(healthbarGroup) as Healthbar;
			BindElement(healthbarGroup, heathbar, dd);
			heathbar.SetDamageDealer(dd);
			heathbar.SetTarget(dd.transform);
		}
		heathbar.Refresh();
	}
	
	// ===========================================================================
	// resource production notification
	// ===========================================================================
	
	public void ShowMineNotification(PMine m)
	{
		// Notifications appear only in town and never on a building still under construction.
		if (!GUIManager.inTown || Production.BuildingInConstruction(m)) return;
		
		Mine mine = m.unit as Mine;
		if (m == null || mine == null) return;
		
		// An already bound notification is left as it is, so repeated calls for the same mine do
		// not reset it.
		FloatingNotification fn = GetElement(notificationGroup, mine) as FloatingNotification;
		if (!fn)
		{
			fn = GetElement(notificationGroup) as FloatingNotification;
			BindElement(notificationGroup, fn, mine);
			fn.SetTarget(mine.transform, mine.offsetToCenter);
			fn.SetNotification(GUIManager.resourcesIcons[mine.type], mine);
			fn.ToggleColorInstant(Production.ResourceIsOverloaded(mine.type));
			// Pressing collects the mine; onDeactivate unbinds the element once it deactivates
			// itself.
			fn.onPress = CollectViaNotification;
			fn.onDeactivate = PoolNotification;
		}
	}
	
	public void HideMineNotification(PMine m)
	{
		if (!GUIManager.inTown) return;
		
		Mine mine = m.unit as Mine;
		if (!mine) return;
		
		// Deactivate is called instead of pooling directly, so unbinding happens through the
		// element's onDeactivate callback.
		if (notificationGroup.binds.ContainsKey(mine))
		{
			(notificationGroup.binds[mine] as FloatingNotification).Deactivate();
		}
	}
	
	public void PoolNotification(MonoBehaviour mb)
	{
		if (!GUIManager.inTown) return;
		
		PoolElement(notificationGroup, mb);
	}
	
	public void CollectViaNotification(MonoBehaviour mb)
	{
		Mine mine = mb as Mine;
		GUIManager.instance.MineCollect(mine);
	}
	
	public void SetMineWarnings(ResourceType rt)
	{
		// Recolors only on a change. The first call for a type recolors only if warn is true;
		// later calls recolor only if warn differs from the stored value. For example, false then
		// true stores false, then toggles every active notification of that type.
		bool warn = Production.ResourceIsOverloaded(rt);
		if (!warningsMemory.ContainsKey(rt) && warn ||
			warningsMemory.ContainsKey(rt) && warningsMemory[rt] != warn)
		{
			foreach (FloatingElement fe in notificationGroup.list)
			{
				// Only visible notifications are recolored; a notification created later gets its
				// color from ToggleColorInstant.
				if (fe.gameObject.activeInHierarchy)
				{
					FloatingNotification fn = fe as FloatingNotification; 
					
					// Every active notification is expected to be bound to a Mine.
					if ((fn.bindedObject as Mine).type == rt)
					{
						fn.ToggleColor(warn);
					}
				}
			}
		}
		
		if (warningsMemory.ContainsKey(rt))
		{
			warningsMemory[rt] = warn;
		}
		else
		{
			warningsMemory.Add(rt, warn);
		}
	}
	
	// ===========================================================================
	// upgrade progressbar
	// ===========================================================================
	
	public void RefreshBuildingProgress(PBuilding b)
	{
		if (!GUIManager.inTown) return;
		
		CityBuilding cb = b.unit as CityBuilding;
		// A unit that is not a CityBuilding gets no bar and goes through the hide path instead.
		if (!cb)
		{
			HideBuildingProgress(b);
			return;
		}
		
		FloatingProgress fp = GetElement(progressbarGroup, cb) as FloatingProgress;
		if (!fp)
		{
			// Above level 0 the building already exists, so its mine notification or production
			// bar is hidden while the upgrade bar shows.
			if (b.level != 0)
			{
				if (cb as Mine)
				{
					HideMineNotification((cb as Mine).pMine);
				}
				else if (cb as Barrack)
				{
					HideBuildingProductionProgress(cb.pData);
				}
				else if (cb as MageTower)
				{
					HideBuildingProductionProgress(cb.pData);
				}
				else if (cb as Lab)
				{
					HideBuildingProductionProgress(cb.pData);
				}
				else if (cb as HeroCamp)
				{
					HideBuildingProductionProgress(cb.pData);
				}
			}
			fp = GetElement(progressbarGroup) as FloatingProgress;
			BindElement(progressbarGroup, fp, cb);
			fp.SetBuilding(cb, Production.GetBuildingUpgradeProgress, Production.GetBuildingUpgradeDuration);
			fp.SetTarget(cb.transform, cb.offsetToCenter);
			// Deactivating the bar unbinds it through HideProgress.
			fp.onDeactivate = HideProgress;
		}
		// Refreshed on every call, whether the bar was just created or already bound.
		fp.Refresh();
	}
	
	public void HideBuildingProgress(PBuilding b)
	{
		if (!GUIManager.inTown) return;
		
		CityBuilding cb = b.unit as CityBuilding;
	
		// Only Hide is called; unbinding follows through the onDeactivate callback set in
		// RefreshBuildingProgress.
		FloatingProgress fp = GetElement(progressbarGroup, cb) as FloatingProgress;
		if (fp) fp.Hide();
		
		// For existing buildings, Production is asked to restore their production display. A hero
		// camp gets it back only while its respawn time is above 0.
		if (b.level == 0) return;
		
		if (b is PMine) 
		{
			Production.UpdateMineNotification(b as PMine);
		} else if (b is PBarrack) 
		{
			Production.UpdateBarrackProgress(b as PBarrack);
		} else if (b is PMageTower) 
		{
			Production.UpdateMageTowerProgress();
		} else if (b is PLab) 
		{
			Production.UpdateLabProgress();
		} else if (b is PHeroCamp && Production.GetHeroRespawnTime(b as PHeroCamp) > 0) 
		{
			RefreshProductionProgress(b);
		}
	}
	
	public void HideProgress(MonoBehaviour mb)
	{
		PoolElement(progressbarGroup, mb);
	}
	
	// ===========================================================================
	// production progress
	// ===========================================================================
	
	public void RefreshProductionProgress(PBuilding b)
	{
		// Skipped outside town and during construction, the same guard as mine notifications.
		if (!GUIManager.inTown || Production.BuildingInConstruction(b)) return;
		
		CityBuilding cb = b.unit as CityBuilding;
		FloatingProgress fp = GetElement(productionGroup, cb) as FloatingProgress;
		if (!fp)
		{
			fp = GetElement(productionGroup) as FloatingProgress;
			BindElement(productionGroup, fp, cb);
		}
		
		// Each building type pairs a progress getter and a duration getter with an icon. Set gets
		// 0 for barracks and 1 for the other types.
		if (b is PBarrack) 
		{
			fp.SetBuilding(cb, Production.GetCurrentUnitProgress, Production.GetCurrentUnitTrainingTime);
			// The icon comes from the first entry of the barrack queue, looked up by ID among
			// CityMeleeData.
			fp.Set(Item.GetAll<CityMeleeData>().Find(u => u.ID == (b as PBarrack).queue[0].id).activIcon, 0);
		} else if (b is PMageTower) 
		{
			PMageTower mt = b as PMageTower;
			fp.SetBuilding(cb, Production.GetSpellUpgradeProgress, Production.GetSpellUpgradeDuration);
			fp.Set(Item.GetAll<CitySpellData>().Find(u => u.ID == (int)mt.queuedUpgrade.Key).activIcon, 1);
		} else if (b is PLab) 
		{
			PLab lab = b as PLab;
			fp.SetBuilding(cb, Production.GetUnitUpgradeProgress, Production.GetUnitUpgradeDuration);
			fp.Set(Item.GetAll<CityMeleeData>().Find(u => u.ID == (int)lab.queuedUpgrade.Key).activIcon, 1);
		} else if (b is PHeroCamp) 
		{
			PHeroCamp hc = b as PHeroCamp;
			fp.SetBuilding(cb, Production.GetHeroRespawnProgress, Production.GetHeroRespawnDuration);
			fp.Set((hc.hero.data as CityUnitData).activIcon, 1);
		} else 
		{
			Debug.Log("тип производства не определился");
		}
		
		// Target and callback are set again on every refresh, even for an element that was already
		// bound.
		fp.SetTarget(cb.transform, cb.offsetToCenter);
		fp.onDeactivate = HideProductionProgress;
		fp.Refresh();
	}
	
	public void HideBuildingProductionProgress(PBuilding b)
	{
		if (!GUIManager.inTown) return;
		
		CityBuilding cb = b.unit as CityBuilding;
		
		FloatingProgress fp = GetElement(productionGroup, cb) as FloatingProgress;
		if (fp) fp.Hide();
	}
	
	public void HideProductionProgress(MonoBehaviour mb)
	{
		PoolElement(productionGroup, mb);
	}
	
	// ===========================================================================
	// floating number
	// ===========================================================================
	
	public void ShowNumber(int num, Color color, Vector3 position)
	{
		// Numbers are never bound, so each call takes a separate element and several can show at
		// once; PoolNumber frees them.
		FloatingNumber fn = GetElement(numberGroup) as FloatingNumber;
		fn.SetNumber(num, color, position, PoolNumber);
	}
	
	public void PoolNumber(FloatingElement fe)
	{
		PoolElement(numberGroup, fe);
	}
	
	// ===========================================================================
	// floating building title
	// ===========================================================================
	
	public void ShowBuildingTitle(CityBuilding b)
	{
		// A building whose title is already shown returns here, before any new element is taken.
		if (buildingTitleGroup.binds.ContainsKey(b)) return;
		
		FloatingBuildingTitle fbt = GetElement(buildingTitleGroup, b) as FloatingBuildingTitle;
		if (!fbt)
		{
			fbt = GetElement(buildingTitleGroup) as FloatingBuildingTitle;
			BindElement(buildingTitleGroup, fbt, b);
			fbt.SetTarget(b.transform, b.offsetToCenter);
			fbt.SetBuilding(b);
			fbt.onDeactivate = HideBuildingTitle;
		}
	}
	
	public void RefreshBuildingTitle(CityBuilding b)
	{
		if (!GUIManager.inTown) return;
		if (buildingTitleGroup.binds.ContainsKey(b))
		{
			(buildingTitleGroup.binds[b] as FloatingBuildingTitle).Refresh();
		}
	}
	
	/// <summary>
	/// Calls Hide on every title in the list, inactive ones included.
	/// </summary>
	public void HideBuildingTitle()
	{
		foreach (FloatingBuildingTitle fbt in buildingTitleGroup.list)
		{
			fbt.Hide();
		}
	}
	
	public void HideBuildingTitle(MonoBehaviour mb)
	{
		PoolElement(buildingTitleGroup, mb);
	}
	
	// ===========================================================================
	// construction menu
	// ===========================================================================

	private void InitializeConstructionMenu()
	{
		// The menu is in no group, so it is never pooled; ClearAllBinds only hides it.
		Transform t = Instantiate(constructionPrefab) as Transform;
		t.parent = floatingElementsNode;
		t.localScale = Vector3.one;
		constructionMenuInstance = t.GetComponent<FloatingConstructionMenu>();
		HideConstructionMenu();
	}
	
	public void ShowConstructionMenu(CityBuilding cb)
	{
		NGUITools.SetActive(constructionMenuInstance.gameObject, true);
		constructionMenuInstance.SetTarget(cb.transform, cb.offsetToCenter);
	}
	
	public void HideConstructionMenu()
	{
		NGUITools.SetActive(constructionMenuInstance.gameObject, false);
	}
	
	// ===========================================================================
	// pointer
	// ===========================================================================
	
	private void InitializePointer()
	{
		Transform t = Instantiate(pointer) as Transform;
		t.parent = overlayFloatingElementsNode;
		t.localScale = Vector3.one;
		pointerInstance = t.GetComponent<FloatingPointer>();
		HidePointer();
	}
	
	public void ShowPointer(CityBuilding cb)
	{
		// fix pointer's blendings
		NGUITools.SetActive(pointerInstance.gameObject, false);
		// The pointer is reparented while inactive and then reactivated: under
		// floatingElementsNode for world-space targets, under the overlay node for screen-space
		// ones.
		pointerInstance.transform.parent = floatingElementsNode;
		NGUITools.SetActive(pointerInstance.gameObject, true);
		
		pointerInstance.SetMode(FloatingElementMode.WorldSpace);
		pointerInstance.TurnDown();
		// The target point is raised 3 units above the building's center offset.
		pointerInstance.SetTarget(cb.transform, cb.offsetToCenter + Vector3.up * 3);
	}
	
	/// <summary>
	/// Offsets are relative to the button, 0.35 up and 0 sideways by default.
	/// </summary>
	public void ShowPointer(Transform buttonTransform, float offsetY = 0.35f, float offsetX = 0)
	{
		// fix pointer's blendings
		NGUITools.SetActive(pointerInstance.gameObject, false);
		pointerInstance.transform.parent = overlayFloatingElementsNode;
		NGUITools.SetActive(pointerInstance.gameObject, true);
		
		pointerInstance.SetMode(FloatingElementMode.ScreenSpace);
		pointerInstance.SetTarget(buttonTransform, new Vector3(offsetX, offsetY, 0));
	}
	
	public void HidePointer()
	{
		// Only hides; the pointer keeps its parent and mode until the next ShowPointer.
		NGUITools.SetActive(pointerInstance.gameObject, false);
	}
}
