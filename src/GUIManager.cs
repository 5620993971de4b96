/*
 * GUIManager is the one GUI controller of a scene, reached through the static instance. It tracks
 * which menu is open through NGUI toggles and drives several areas: city building selection (drag
 * checks against the first A* grid graph, upgrades, placing a bought construction), the episode
 * map, mage tower spell slots, the shop and bank, the combat HUD, the dialog panel and tutorial
 * highlighting. These areas share currentBuilding, the static construction fields and the static
 * tutorial fields call, callbackDelegate and sprites. Awake must run first: it sets instance,
 * fills the resource tables, activates children and finds the GUI camera. Start then wires the
 * pulse tweener and the callback delegate, preloads the item lists and collects the colliders that
 * ToggleGUI locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Most static members read instance, so they need a live GUIManager between Awake and OnDestroy.
/// </summary>
public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// Default duration of the portrait colour tweens in the dialog panel; the fade-out before a
	/// portrait swap uses half of it, 0.165 seconds.
	/// </summary>
	private const float charactersTweenDuration = 0.33f;

	// Addressible singleton
	public static GUIManager instance;
	/// <summary>
	/// Reads through instance, so calling it before Awake or after OnDestroy throws a
	/// NullReferenceException.
	/// </summary>
	public static ScrollMenu scrollMenu { get { return instance._scrollMenu; } }
	/// <summary>
	/// Built lazily on first use and reused afterwards. The shader is found by name only once, and
	/// HideAndDontSave keeps the runtime material out of the scene. ToggleSpriteState assigns it to
	/// sprites shown as inactive.
	/// </summary>
	public Material overlayMaterial
	{
		get
		{
			if (_overlayMaterial != null)
				return _overlayMaterial;
			if (_overlayShader == null)
				_overlayShader = Shader.Find("Custom/Transparent Overlay Color Blend");
			_overlayMaterial = new Material(_overlayShader);
			_overlayMaterial.hideFlags = HideFlags.HideAndDontSave;
			return _overlayMaterial;
		}
	}

	private static GUIInfoWindow infoWindow;
	// is side panel is activate menu
	public static bool inInfo	{ get { return GUIInfoWindow.instance && GUIInfoWindow.instance.toggle.value; } }
	public static bool inBarrack	{ get { return GUIBarrackWindow.instance && GUIBarrackWindow.instance.toggle.value; } }
	public static bool inTown	{ get { return instance.cityMenuToggle.value; } }
	public static bool inExplore	{ get { return instance.exploreMenuToggle.value; } }
	public static bool inLab		{ get { return GUILabWindow.instance && GUILabWindow.instance.toggle.value; } }
	public static bool inMap		{ get { return instance.mapMenuToggle.value; } }
	public static bool inCombatFinal	{ get { return instance.combatFinalToggle.value; } }
	public static bool inMageTower	{ get { return instance.mageTowerToggle.value; } }
	public static bool inShop		{ get { return instance.shopToggle.value; } }
	/// <summary>
	/// inDialog and inSelectionMenu read whether a GameObject is active rather than a toggle value,
	/// so they stay true until the hide routines deactivate the object.
	/// </summary>
	public static bool inDialog	{ get { return instance.dialogMenu.activeInHierarchy; } }
	public static bool inSelectionMenu { get { return instance.buildingSelectionPanel.gameObject.activeInHierarchy;} }
	public static bool inBankMenu { get { return instance.bankToggle.value; } }

	private static Window[] windows;

	[SerializeField]
	private ScrollMenu _scrollMenu;

	// Toggles are used to graphically display current menu
	[SerializeField]
	private UIToggle combatMenuToggle;
	[SerializeField]
	private UIToggle exploreMenuToggle;
	[SerializeField]
	private UIToggle cityMenuToggle;
	[SerializeField]
	private UIToggle combatFinalToggle;
	[SerializeField]
	private UIToggle mageTowerToggle;
	[SerializeField]
	private UIToggle shopToggle;
	[SerializeField]
	private UIToggle bankToggle;
	public UIToggle mapMenuToggle;

	/// <summary>
	/// Episode index whose map prefab is currently instantiated. -1 means none, which forces
	/// ShowEpisodeMap to rebuild on the next call; HideMapMenu resets it to -1.
	/// </summary>
	private int lastShownEpisode = -1;
	private Shader _overlayShader;
	private Material _overlayMaterial;

	/// <summary>
	/// Transform position recorded when a building drag starts. A rejected drop snaps back to it.
	/// </summary>
	private Vector3 buildingTransformOrigin = Vector3.zero;
	/// <summary>
	/// Collider bounds centre at drag start. It centres the origin-island box used by the placement
	/// tests.
	/// </summary>
	private Vector3 buildingOrigin = Vector3.zero;
	int cachedBarrackUnitsCount = 0;

	public Sprite[] barracksIcons;
	public Sprite[] barracksButtons;
	CityMeleeData uiUnitType;

	[SerializeField]
	private GameObject combatFinalVictoryFold;
	[SerializeField]
	private GameObject combatFinalDefeatedFold;
	[SerializeField]
	private UILabel combatFinalNoCasualtiesLabel;
	[SerializeField]
	private GUIItemList cUnitIcons;
	public EventHandler onBattleFinalConfirm;
	public EventHandler onAttackConfirm;

	[SerializeField]
	private Transform mapNode;
	[SerializeField]
	private UILabel navcoinLabel;
	/// <summary>
	/// Episode shown on the map. ShowCityMenu sets it to Player.unlockedEpisode, and PrevEpisode
	/// and NextEpisode keep it in the range of unlocked episodes.
	/// </summary>
	private int episodeIndex;
	private GameObject episodeMapInstance;
	/// <summary>
	/// Fully transparent white and grey, used as fade-out targets when a dialog portrait is swapped
	/// or removed.
	/// </summary>
	private Color whiteClear = new Color(1, 1, 1, 0);
	private Color greyClear = new Color(0.5f, 0.5f, 0.5f, 0);

	[SerializeField]
	private GUIItemList kSpellIcons;
	[SerializeField]
	private GUIItemList aSpellIcons;
	[SerializeField]
	private UILabel availableSpellsLabel;

	[SerializeField]
	private GUIItemList buildingCards;
	[SerializeField]
	private GUIItemList gemCards;

	[SerializeField]
	private BuildingSelectionMenu buildingSelectionMenu;

	public EventHandler onBuildingInteract;
	private TweenAlpha buildingSelectionTweener;
	private UIGrid buildingSelectionGrid;
	[SerializeField]
	private UIPanel buildingSelectionPanel;
	[SerializeField]
	private UIButton buildingInteractButton;
	[SerializeField]
	private UIButton buildingInfoButton;
	[SerializeField]
	private UIButton buildingUpgradeButton;
	[SerializeField]
	private UIButton buildingUpgradeFinishButton;
	[SerializeField]
	private UIButton buildingCancelButton;
	[SerializeField]
	private UIButton portalDefenseButton;

	[SerializeField]
	private UILabel buildingSelectionLabel;
	[SerializeField]
	private UILabel buildingBoostLabel;
	[SerializeField]
	private UILabel mineResourceCountLabel;
	[SerializeField]
	private Sprite infoSprite;
	[SerializeField]
	private Sprite upgradeSprite;
	[SerializeField]
	private UI2DSprite infoButton;

	/// <summary>
	/// Sprites indexed by resource type minus one where a mine icon is set. BuildResourceList
	/// indexes it by position in its resources array instead.
	/// </summary>
	public Sprite[] resourceSprite;

	/// <summary>
	/// Static tables filled by SetResourceData. They outlive this component, so every Awake checks
	/// ContainsKey before Add; a second Add of the same key would throw.
	/// </summary>
	public static Dictionary<ResourceType, string> resourcesIcons = new Dictionary<ResourceType, string>();
	public static Dictionary<ResourceType, Color> resourceColors = new Dictionary<ResourceType, Color>();
	[SerializeField]
	private ResourceBar[] cityResourceBars;
	[SerializeField]
	private ResourceBar[] combatResourceBars;
	/// <summary>
	/// The attractors pair by index with the resource bars and with resourceParticlesPrefabs; index
	/// = (int)ResourceType - 1.
	/// </summary>
	public ParticleAttractor2D[] cityResourceParticleAttractors;
	public ParticleAttractor2D[] combatResourceParticleAttractors;
	public GameObject[] resourceParticlesPrefabs;

	[SerializeField]
	private GameObject resourceBarsRoot;

	public static Camera guiCamera;

	[HideInInspector]
	public CityBuilding currentBuilding;
	private Player player;
	private GameCamera gameCamera;

	[SerializeField]
	private Transform manaParticlePrefab;
	[SerializeField]
	private ParticleAttractor2D manaParticleAttractor;
	/// <summary>
	/// Grid node size, refreshed from the graph by each placement test before GetBorderBounds reads
	/// it.
	/// </summary>
	private float nodeSize;
	/// <summary>
	/// Result of the last placement test. OnBuildingDragEnd reads it to decide between saving and
	/// snapping back.
	/// </summary>
	private bool allow;

	/// <summary>
	/// Rebuilt by RefreshFilteredBuildingList. Shop cards are filled in this list's order, and
	/// BuyBuilding indexes it with the card index, so the two orders must match.
	/// </summary>
	private List<CityBuildingData> filteredBuildingList;

	/// <summary>
	/// Static state of a bought but unconfirmed construction. It is set by BuyBuilding and cleared
	/// by ConfirmConstructionApply or CancelConstruction. The transform's parent is the root that
	/// gets moved and destroyed.
	/// </summary>
	private static Transform currentConstructionTransform;
	private static CityBuilding currentConstruction;
	private static Unit currentConstructionUnit;

	[SerializeField]
	private AnimationTweener combatBottomPanelTweener;
	[SerializeField]
	private TweenAlpha combatButtonPanelTweener;
	[SerializeField]
	private TweenScale combatEndButtonTweener;

	[SerializeField]
	private GUIItemList combatIcons;
	[SerializeField]
	private GUIItemList heroIcons;
	[SerializeField]
	private GUIItemList spellIcons;

	[SerializeField]
	private UIPanel combatPanel;

	public CombatCastEventHandler onCombatCast;

	[SerializeField]
	private UILabel manaLabel;
	[SerializeField]
	private UILabel timerLabel;
	[SerializeField]
	private UILabel attackLabel;

	[SerializeField]
	private TweenColor manaColorTweener;
	[SerializeField]
	private TweenColor timerColorTweener;
	[SerializeField]
	private TweenScale manaScaleTweener;
	[SerializeField]
	private TweenScale timerScaleTweener;
	[SerializeField]
	private TweenScale manaIconScaleTweener;

	[SerializeField]
	private UILabel noTrophiesLabel;
	[SerializeField]
	private GameObject trophiesGameObject;
	[SerializeField]
	private GameObject combatTopPannelGO;
	[SerializeField]
	private UI2DSprite[] trophiesIcons;
	[SerializeField]
	private UILabel[] trophiesLabels;
	[SerializeField]
	private UIGrid trophiesResourcesGrid;

	/// <summary>
	/// Set by ShowCombatMenu. ShowAttackButtons gives no barrack or hero buttons when it is true.
	/// </summary>
	private bool defense;

	/// <summary>
	/// The dialog state is kept in fields so RefreshDialogLabels can re-localize on a language
	/// change and the portrait swap routines can read the current characters and tail.
	/// </summary>
	private DialogEventHandler onDialogProgress;
	private object[] speechData;
	private string nameKey;
	private string speechKey;
	private Sprite leftCharacter;
	private Sprite rightCharacter;
	private DialogTail tail;

    [SerializeField]
    private UILabel dialogNameLabel;
    [SerializeField]
    private UILabel dialogSpeechLabel;
	[SerializeField]
	private TypewriterEffect dialogTypewriter;
	[SerializeField]
	private TweenAlpha dialogFadeTweener;
	[SerializeField]
	private TweenAlpha dialogLeftTweener;
	[SerializeField]
	private TweenAlpha dialogRightTweener;
	[SerializeField]
	private TweenAlpha dialogMainTweener;
	[SerializeField]
	private TweenColor leftCharacterColorTween;
	[SerializeField]
	private TweenColor rightCharacterColorTween;
	[SerializeField]
	private TweenScale leftCharacterScaleTween;
	[SerializeField]
	private TweenScale rightCharacterScaleTween;
	[SerializeField]
	private TweenPosition dialogBackgroundPositionTween;
	[SerializeField]
	private UI2DSprite leftCharacterSprite;
    [SerializeField]
    private UI2DSprite rightCharacterSprite;
    [SerializeField]
    private GameObject dialogMenu;
	[SerializeField]
	private GameObject dialogContinueLabel;
	[SerializeField]
	private Collider2D dialogCollider;

	[SerializeField]
	private Sprite interactionDefaultIcon;
	[SerializeField]
	private UI2DSprite interactionIcon;
	[SerializeField]
	private UI2DSprite resCollectIcon;

	[SerializeField]
	private UI2DSprite[] spriteRefs;
	[SerializeField]
	private Color highlightColor;
	[SerializeField]
	private Color highlightColorPulse;
	[SerializeField]
	private FloatLinearTweener pulseTweener;
	/// <summary>
	/// Sprites tinted by the current tutorial highlight. ColorApply pulses them, and
	/// TurnOffLastHighlight restores them and sets this back to null.
	/// </summary>
	private static UI2DSprite[] sprites;

	/// <summary>
	/// Set by ToggleGUIRoutine at the end of the frame in which ToggleGUI was called, not at the
	/// call itself.
	/// </summary>
	public static bool guiLocked;

	void Awake()
	{
		instance = this;

		// Player and camera are cached from Static here, so Static.instance must already exist
		// when this object awakes.
		player = Static.instance.Player;
		gameCamera = Static.instance.MainCamera;

		SetResourceData();
		SelectionMenuResetButtonsPositions();

		// Enable colliders that were disabled to fix Awake vs Reset problem
		for (int i = 0; i < transform.childCount; i++)
		{
			NGUITools.SetActive(transform.GetChild(i).gameObject, true);
		}

		// GUI camera used by the particle spawners to turn a viewport point into GUI world space.
		guiCamera = NGUITools.FindCameraForLayer(LayersManager.guiLayer);
		// The selection tweener and grid are cached here because the selection menu code reads
		// them on every call.
		buildingSelectionTweener = buildingSelectionPanel.GetComponent<TweenAlpha>();
		buildingSelectionGrid = buildingSelectionPanel.gameObject.GetComponentInChildren<UIGrid>();
	}

	void OnLevelWasLoaded()
	{
		HideDialogMenuInstant();
	}

	void Start()
	{
		// Order matters: callbackDelegate must exist before any SubscribeToButton, and
		// InitializeGUILocks collects colliders only after Awake has activated the children.
		InitializePulseTweener();
		InitializeCallback();

		HideDialogMenuInstant();
		PreloadElements();
		InitializeGUILocks();
	}

	/// <summary>
	/// Fills the static icon tags and colours once per key, then links each particle attractor to
	/// the bar or mana effect it pumps.
	/// </summary>
	private void SetResourceData()
	{
		if (!resourcesIcons.ContainsKey(ResourceType.None))
			resourcesIcons.Add(ResourceType.None, string.Empty);
		if (!resourcesIcons.ContainsKey(ResourceType.Wood))
			resourcesIcons.Add(ResourceType.Wood, "{rw}");
		if (!resourcesIcons.ContainsKey(ResourceType.Stone))
			resourcesIcons.Add(ResourceType.Stone, "{rs}");
		if (!resourcesIcons.ContainsKey(ResourceType.Iron))
			resourcesIcons.Add(ResourceType.Iron, "{ri}");
		if (!resourcesIcons.ContainsKey(ResourceType.Gold))
			resourcesIcons.Add(ResourceType.Gold, "{rg}");
		if (!resourcesIcons.ContainsKey(ResourceType.Gem))
			resourcesIcons.Add(ResourceType.Gem, "{re}");
		if (!resourcesIcons.ContainsKey(ResourceType.Token))
			resourcesIcons.Add(ResourceType.Token, "{rt}");

		if (!resourceColors.ContainsKey(ResourceType.Wood))
			resourceColors.Add(ResourceType.Wood, new Color(236f / 255f, 146f / 255f, 0f / 255f));
		if (!resourceColors.ContainsKey(ResourceType.Stone))
			resourceColors.Add(ResourceType.Stone, new Color(241f / 255f, 242f / 255f, 249f / 255f));
		if (!resourceColors.ContainsKey(ResourceType.Iron))
			resourceColors.Add(ResourceType.Iron, new Color(164f / 255f, 1.4912281f, 248f / 255f));
		if (!resourceColors.ContainsKey(ResourceType.Gold))
			resourceColors.Add(ResourceType.Gold, Color.yellow);
		if (!resourceColors.ContainsKey(ResourceType.Gem))
			resourceColors.Add(ResourceType.Gem, Color.green);
		if (!resourceColors.ContainsKey(ResourceType.Token))
			resourceColors.Add(ResourceType.Token, Color.cyan);

		// The loops run over the attractor arrays, so each resource bar array needs at least as
		// many entries as its attractor array; attractor i pumps bar i.
		for (int i = 0; i < cityResourceParticleAttractors.Length; i++)
			cityResourceParticleAttractors[i].onParticleHit = cityResourceBars[i].IconPump;
		for (int i = 0; i < combatResourceParticleAttractors.Length; i++)
			combatResourceParticleAttractors[i].onParticleHit = combatResourceBars[i].IconPump;
		// A mana particle reaching its attractor starts the mana icon pump through GainMana.
		manaParticleAttractor.onParticleHit = GainMana;
	}

	private void PreloadElements()
	{
		// Sizes each item list once at startup, with fixed counts for combat and shop lists. The
		// available-spell list takes its count from the first MageTowerData entry's numSlots.
		cUnitIcons.RefreshList(4); // most big battle

		heroIcons.RefreshList(2);
		combatIcons.RefreshList(4);
		spellIcons.RefreshList(6);

		buildingCards.RefreshList(10);// always 10
		gemCards.RefreshList(5); // always 5

		kSpellIcons.RefreshList(Item.GetAll<CitySpellData>().Count);
		aSpellIcons.RefreshList(Item.GetAll<MageTowerData>()[0].numSlots.Count);
	}

	void OnDestroy()
	{
		instance = null;
	}

	void OnLocalize()
	{
		// Re-renders the labels of whatever window is open when NGUI sends OnLocalize after a
		// language change.
		RefreshCurrentWindow(currentBuilding ? currentBuilding.pData : null);
	}

	// called after turning corresponding toggle value to true and visualization is complete
	public void RefreshCurrentWindow(PBuilding b)
	{
		// Windows hosted in the scroll menu are refreshed only while it is enabled. The selection
		// menu and the shop are refreshed independently. This method is also subscribed to
		// Production.onBuildingUpgradeDone by BuildingUpgrade.
		if (scrollMenu.ScrollMenuIsEnabled())
		{
			if (inInfo) GUIInfoWindow.instance.RefreshLabels();
			if (inBarrack) GUIBarrackWindow.instance.RefreshLabels();
			if (inLab) GUILabWindow.instance.RefreshLabels();
			if (inMap) RefreshMapLabels();
			if (inCombatFinal) RefreshCombatFinalLabels();
			if (inMageTower) RefreshMageTowerLabels();
			if (inDialog) RefreshDialogLabels();
			if (inBankMenu) RefreshBankLabels();
		}

		if (inSelectionMenu) RefreshSelectMenuLabels();
		if (inShop) RefreshShopLabels();
	}

	/// <summary>
	/// Selection and deselection are null-safe, so they can be called with no building chosen.
	/// </summary>
	private void SelectCurrentBuilding()
	{
		if (!currentBuilding)
			return;

		currentBuilding.Select();

		FloatingGUI.instance.ShowBuildingTitle(currentBuilding);
	}

	public void DeselectCurrentBuilding()
	{
		if (!currentBuilding)
			return;

		currentBuilding.Deselect();
		
		FloatingGUI.instance.HideBuildingTitle();
	}

	public static string BuildGemLabel(int amount)
	{
		// For the language at knownLanguages index 1, the form depends on the last two digits: 1
		// or 21 take _single, 3 or 24 take _odd_rus, and 12, 14, 5 or 111 take _normal. Any other
		// language takes _single only for exactly 1.
		string key;
		if (Localization.language == Localization.knownLanguages[1])
		{
			int m10 = amount % 10;
			int m100 = amount % 100;
			if (m100 == 11 || m100 == 12 || m100 == 13 || m100 == 14)
				key = "gui_resourcegems_normal";
			else if (m10 == 1)
				key = "gui_resourcegems_single";
			else if (m10 == 2 || m10 == 3 || m10 == 4)
				key = "gui_resourcegems_odd_rus";
			else
				key = "gui_resourcegems_normal";
		}
		else
		{
			key = amount == 1 ? "gui_resourcegems_single" : "gui_resourcegems_normal";
		}

		return Localization.Get(key);
	}


	// Build list of resources amounts with icons
	public static bool BuildResourceList(int[] resources, UI2DSprite[] resourcesIcons, UILabel[] resourcesLabels, UIGrid resourcesGrid)
	{
		bool hasSomething = false;

		if (resources != null && resources.Length > 0)
		{
			int resCount = 0;
			for (int i = 0; i < resources.Length; i++)
			{
				if (resources[i] > 0)
				{
					hasSomething = true;
					NGUITools.SetActive(resourcesLabels[resCount].cachedTransform.parent.gameObject, true);
					resourcesIcons[resCount].sprite2D = instance.resourceSprite[i];
					resourcesLabels[resCount].text = resources[i].ToString();
					resCount++;
				}
				// Stops once every slot is used, so later positive amounts are dropped.
				if (resCount >= resourcesIcons.Length)
					break;
			}
			for (int i = resCount; i < resourcesIcons.Length; i++)
			{
				NGUITools.SetActive(resourcesLabels[i].cachedTransform.parent.gameObject, false);
			}
		}
		// The grid is repositioned only when at least one slot was shown.
		if (hasSomething)
		{
			resourcesGrid.Reposition();
		}

		return hasSomething;
	}

	public static string BuildTimeLeftLabel(float progressTime, float finishTime)
	{
		// Seconds are rounded up, so 59.2 s left shows as 60 s and lands in the minutes branch.
		// The value is not clamped, so progress past finish gives zero or negative seconds.
		int secs = Mathf.CeilToInt(finishTime - progressTime);

		// less than a minute
		if (secs < 60)
		{
			return string.Format(Localization.Get("timeformat_s"), secs);
		}
		// less than an hour
		else if (secs < 3600)
		{
			int minutes = Mathf.FloorToInt(secs / 60);
			int seconds = secs - minutes * 60;
			return string.Format(Localization.Get("timeformat_ms"), minutes, seconds);
		}
		// more than an hour
		else
		{
			// Seconds are dropped above an hour: 3726 s gives 1 hour 2 minutes.
			int hours = Mathf.FloorToInt(secs / 3600);
			int minutes = Mathf.FloorToInt((secs - hours * 3600) / 60);

			return string.Format(Localization.Get("timeformat_hm"), hours, minutes);
		}
	}

	public static string BuildCombatTimeLeftLabel(float timeLeft)
	{
		// Example: 125.3 s rounds up to 126 and gives 2 minutes 6 seconds. Minutes are not capped
		// at 60.
		int secs = Mathf.CeilToInt(timeLeft);
		int minutes = Mathf.FloorToInt(secs / 60);
		int seconds = secs - minutes * 60;
		return string.Format(Localization.Get("timeformat_combat"), minutes, seconds);
	}

	public static string BuildRequiredTimeLabel(float time)
	{
		// Unlike BuildTimeLeftLabel, a zero time gets its own key, and whole units drop the
		// smaller part: 120 s uses timeformat_m, 3600 s uses timeformat_h, and 3660 s uses
		// timeformat_hm.
		int secs = Mathf.CeilToInt(time);

		if (secs == 0)
		{
			return Localization.Get("timeformat_notime");
		}
		// less than a minute
		else if (secs < 60)
		{
			return string.Format(Localization.Get("timeformat_s"), secs);
		}
		// less than an hour
		else if (secs < 3600)
		{
			int minutes = Mathf.FloorToInt(secs / 60);
			int seconds = secs - minutes * 60;
			{
				if (seconds == 0)
				{
					return string.Format(Localization.Get("timeformat_m"), minutes);
				}
				else
				{
					return string.Format(Localization.Get("timeformat_ms"), minutes, seconds);
				}
			}
		}
		// more than an hour
		else
		{
			int hours = Mathf.FloorToInt(secs / 3600);
			int minutes = Mathf.FloorToInt((secs - hours * 3600) / 60);

			if (minutes == 0)
			{
				return string.Format(Localization.Get("timeformat_h"), hours);
			}

			return string.Format(Localization.Get("timeformat_hm"), hours, minutes);
		}
	}

	public static void ToggleSpriteState( UI2DSprite sprite, bool enabled, Color inactiveColor )
	{
		// An enabled sprite gets white and its default material back. A disabled one gets the
		// given tint plus the shared overlay material.
		if ( !sprite ) return;

		if ( enabled )
		{
            sprite.color = Color.white;
			if ( sprite.material != null )
				sprite.material = null;
		}
		else
		{
			sprite.color = inactiveColor;
			sprite.material = instance.overlayMaterial;
		}
	}

	public void SpawnResourceParticles( Vector3 position, int amount = 1, ResourceType type = ResourceType.Gem, bool screenSpace = false )
	{
		// Because && binds tighter than ||, this returns for amount <= 0, or for a world point
		// outside the screen; the off-screen test is skipped when screenSpace is true.
		if (amount <= 0 || !GameCamera.ScreenContainsPoint(position) && !screenSpace)
			return;

		// The resource type maps to index type - 1 in both the prefab array and the attractor
		// arrays.
		int typeIndex = (int)type-1;

		Transform particle = (PoolManager.Pools[Hash.particlesPool].Spawn (resourceParticlesPrefabs[typeIndex].transform));
		particle.parent = FloatingGUI.instance.floatingElementsNode;
		Vector3 screenPosition;
		if (!screenSpace) 
		{
			// A world point is lifted 2 units, projected by the main camera to the viewport, then
			// unprojected by guiCamera. Scale runs from 0.5 to 1 with GameCamera.scaleFactor.
			particle.localScale = Vector3.one*Mathf.Lerp(.5f, 1f, GameCamera.scaleFactor);
			screenPosition = Camera.main.WorldToViewportPoint (position + Vector3.up*2f);
			screenPosition = guiCamera.ViewportToWorldPoint (screenPosition);
			screenPosition.z = 0f;
		} 
		else 
		{
			particle.localScale = Vector3.one;
			screenPosition = position;
			screenPosition.z = -.5f;
		}
		particle.position = screenPosition;

		EmissionControl emission;
		// Amount buckets: 40 gives Few, 500 gives Several and 5000 gives Many; 1 to 3 give exact
		// emissions.
		if (amount <= 1)
			emission = EmissionControl.One;
		else if (amount <= 2)
			emission = EmissionControl.Two;
		else if (amount <= 3)
			emission = EmissionControl.Three;
		else if (amount <= 50)
			emission = EmissionControl.Few;
		else if (amount <= 1000)
			emission = EmissionControl.Several;
		else
			emission = EmissionControl.Many;

		// City attractors are used while the city bars' parent is active in the hierarchy,
		// otherwise the combat ones; each branch also checks that its array is non-empty.
		if (cityResourceParticleAttractors != null && cityResourceParticleAttractors.Length != 0 && cityResourceParticleAttractors[0].transform.parent.gameObject.activeInHierarchy)
			cityResourceParticleAttractors [typeIndex].Add (particle.particleSystem, emission);
		else if (combatResourceParticleAttractors != null && combatResourceParticleAttractors.Length != 0 && combatResourceParticleAttractors[0].transform.parent.gameObject.activeInHierarchy)
			combatResourceParticleAttractors [typeIndex].Add (particle.particleSystem, emission);
	}

	/// <summary>
	/// Spawns and places the particle exactly like SpawnResourceParticles; hits on the mana
	/// attractor call GainMana.
	/// </summary>
	public void SpawnManaParticle( Vector3 position, int amount = 1, bool screenSpace = false )
	{
		if (amount <= 0 || !GameCamera.ScreenContainsPoint(position) && !screenSpace)
			return;

		Transform particle = (PoolManager.Pools[Hash.particlesPool].Spawn (manaParticlePrefab));
		particle.parent = FloatingGUI.instance.floatingElementsNode;
		Vector3 screenPosition;
		if (!screenSpace) 
		{
			particle.localScale = Vector3.one*Mathf.Lerp(.5f, 1f, GameCamera.scaleFactor);
			screenPosition = Camera.main.WorldToViewportPoint (position + Vector3.up*2f);
			screenPosition = guiCamera.ViewportToWorldPoint (screenPosition);
			screenPosition.z = 0f;
		} 
		else 
		{
			particle.localScale = Vector3.one;
			screenPosition = position;
			screenPosition.z = -.5f;
		}
		particle.position = screenPosition;

		EmissionControl emission;
		if (amount <= 1)
			emission = EmissionControl.One;
		else if (amount <= 2)
			emission = EmissionControl.Two;
		else if (amount <= 3)
			emission = EmissionControl.Three;
		else if (amount <= 50)
			emission = EmissionControl.Few;
		else if (amount <= 1000)
			emission = EmissionControl.Several;
		else
			emission = EmissionControl.Many;

		// The particle is handed to the attractor only while it is active in the hierarchy.
		if (manaParticleAttractor.gameObject.activeInHierarchy)
			manaParticleAttractor.Add (particle.particleSystem, emission);
	}

	/// <summary>
	/// Closes the selection menu and building title before the info window opens in Unit mode for
	/// the selected building.
	/// </summary>
	public void BuildingInfo()
	{
		HideSelectMenu();
		FloatingGUI.instance.HideBuildingTitle();

		GUIInfoWindow.instance.Show(currentBuilding.pData, false, GUIInfoWindow.GUIInfoWindowMode.Unit);
	}

	public void BuildingCancel()
	{
		Production.CancelBuildingUpgrade(currentBuilding.pData);
	}

	/// <summary>
	/// onBuildingInteract is the handler chain built by SetBuildingSelectionMenu for the current
	/// building.
	/// </summary>
	public void BuildingInteract()
	{
		if (onBuildingInteract != null)
			onBuildingInteract();
	}

	public void PortalDefense()
	{
		// The defense scene loads only after the popup confirms, through DefenseConfirm.
		PopupGUI.instance.ShowDefenseConfirm(DefenseConfirm);
	}

	void DefenseConfirm ()
	{
		HideSelectMenu();
		var param = new SceneParam {sceneName = "DefenseScene"};
		Static.instance.LoadScene(param);
	}

	/// <summary>
	/// The handlers are removed before they are added, so repeated upgrades subscribe them once.
	/// </summary>
	private void BuildingUpgrade()
	{
		Production.UpgradeBuilding(currentBuilding.pData);
		Production.onBuildingUpgradeDone -= this.RefreshCurrentWindow;
		Production.onBuildingUpgradeDone -= this.RefreshBuildingMenu;
		Production.onBuildingUpgradeDone += this.RefreshCurrentWindow;
		Production.onBuildingUpgradeDone += this.RefreshBuildingMenu;
		// Refreshing right away shows the upgrading state (cancel and finish buttons, boost price)
		// before the done event arrives.
		RefreshBuildingMenu();
	}

	public void BuildingFinishUpgrade()
	{
		GUIInfoWindow.instance.SetToCompleteBuildingUpgrade(currentBuilding.pData);
	}

	public void SelectionTransitionComplete()
	{
		// The panel is deactivated only when the alpha tween sits near zero, that is after a
		// reverse play; after a forward play it stays active.
		if(buildingSelectionTweener.value <= 0.01f)
			NGUITools.SetActive(buildingSelectionPanel.gameObject, false);
		SelectionMenuResetButtonsPositions();
	}

	/// <summary>
	/// Only hidden buttons are moved to zero, so the grid's Reposition lays out just the visible
	/// ones.
	/// </summary>
	private void SelectionMenuResetButtonsPositions()
	{
		// Reset button local positions
		if(!buildingCancelButton.gameObject.activeInHierarchy)
			buildingCancelButton.transform.localPosition = Vector3.zero;
		if(!buildingUpgradeFinishButton.gameObject.activeInHierarchy)
			buildingUpgradeFinishButton.transform.localPosition = Vector3.zero;
		if(!buildingInteractButton.gameObject.activeInHierarchy)
			buildingInteractButton.transform.localPosition = Vector3.zero;
		if(!buildingInfoButton.gameObject.activeInHierarchy)
			buildingInfoButton.transform.localPosition = Vector3.zero;
	}

	public void SelectBuilding( CityBuilding cityBuilding, bool showMenu = false )
	{
		// if construction is in progress then try to cancel it and, if successful, replace it with selected one
		if ( currentConstruction )
		{
			// Tapping the construction being placed does nothing. Any other building first cancels
			// that construction.
			if ( cityBuilding == currentConstruction )
				return;

			CancelConstruction();
		}

		// one building a time
		if ( currentBuilding == cityBuilding && buildingSelectionTweener.value >= 1f )
			return;
		// if previous building was selected then deselect it
		DeselectCurrentBuilding();
		// setup new building
		currentBuilding = cityBuilding;
		// make selection visible
		SelectCurrentBuilding();
		// The early return above skips reselection only when the same building is chosen and the
		// menu tween has fully reached 1.
		SelectBuilding(showMenu);
	}

	/// <summary>
	/// Installs the camera's drag and click hooks, then shows the menu. HideSelectMenu removes the
	/// same four hooks.
	/// </summary>
	void SelectBuilding(bool showMenu)
	{
		// enable extended click detection
		gameCamera.onTryObjectDrag =	OnTryBuildingDrag;
		// The hooks are installed even when pData is null, which returns before any menu is shown.
		gameCamera.onDragCellProgress = OnBuildingDragProgress;
		gameCamera.onDragEnd = OnBuildingDragEnd;
		gameCamera.onClick = AutoDeselect;

		if (currentBuilding.pData == null)
			return;

		// show menu with selected building options
		NGUITools.SetActive(buildingSelectionPanel.gameObject, true);
		RefreshSelectMenuLabels();
		// With showMenu true the menu fades in. Otherwise, unless a construction is pending, the
		// building's interaction runs at once, so a plain tap opens its window directly.
		if (showMenu)
			buildingSelectionTweener.PlayForward();
		else if (!currentConstruction)
			BuildingInteract();

		RefreshBuildingMenu();
	}

	public void RefreshBuildingMenu()
	{
		if (!currentBuilding)
			return;
		RefreshBuildingMenu(currentBuilding.pData);
	}

	public void RefreshSelectMenuLabels()
	{
		if (!currentBuilding || currentBuilding.pData == null)
			return;

		// Localize resets the text to the localized format string, which is then filled with the
		// name and level; level 0 shows the name alone.
		buildingSelectionLabel.Localize();
		string name = Localization.Get((ID)currentBuilding.data.ID + "_name");
		buildingSelectionLabel.text = currentBuilding.pData.level > 0? string.Format(buildingSelectionLabel.text,
			name,
			currentBuilding.pData.level) : name;
	}

	private void RefreshBuildingMenu(PBuilding b)
	{
		if (currentBuilding.data == null || currentBuilding.pData == null)
			return;

		// Building ID picks the interaction. Window-opening handlers also hide the selection menu
		// and title; mine collection keeps them visible; other buildings get no interaction.
		if (currentBuilding.data.ID == (int)ID.Barracks)
		{
			SetBuildingSelectionMenu(GUIBarrackWindow.instance.Show, true);
		}
		else if (currentBuilding.data.ID == (int)ID.Lab)
		{
			SetBuildingSelectionMenu(GUILabWindow.instance.Show, true);
		}
		else if (currentBuilding.data.ID == (int)ID.Map)
		{
			SetBuildingSelectionMenu(ShowMapMenu, true);
		}
		else if (currentBuilding.data.ID == (int)ID.Castle)
		{
			SetBuildingSelectionMenu(ShowCastleMenu, true);
		}
		else if (currentBuilding.data.ID == (int)ID.MageTower)
		{
			SetBuildingSelectionMenu(ShowMageTowerMenu, true);
		}
		else if (currentBuilding.data.ID == (int)ID.HeroCamp)
		{
			SetBuildingSelectionMenu(ShowHeroInfo, true);
		}
		else if (currentBuilding as Mine)
		{
			SetBuildingSelectionMenu(MineCollect, false);
		}
		else
		{
			SetBuildingSelectionMenu(null, false);
		}
	}

	private void SetInteractionIcon(UI2DSprite sprite, Sprite icon = null)
	{
		if (icon == null)
			icon = interactionDefaultIcon;
		// Keeps the icon's aspect at the sprite's fixed height: a 200x100 icon on a sprite 60 high
		// gives width 120.
		float ar = icon.rect.width / icon.rect.height;
		sprite.sprite2D = icon;
		sprite.width = Mathf.RoundToInt(ar * sprite.height);
	}

	private void SetBuildingSelectionMenu(EventHandler onBuildingInteract, bool hideSelectionMenuOnInteract)
	{
		// Upgrade and busy state are read once here and decide the icon, the cancel button and the
		// finish button below.
		bool upgrading = Production.BuildingIsCurrentlyUpgrading(currentBuilding.pData);
		bool busy = Production.BuildingIsCurrentlyBusy(currentBuilding.pData);
		bool canUpgrade = Production.BuildingUpgradeIsAvailable(currentBuilding.pData) && !upgrading;

		// The info button shows the upgrade sprite when an upgrade is available and none is
		// running.
		SetInteractionIcon(infoButton, canUpgrade? upgradeSprite : infoSprite);
		// Info is hidden for the Map and the Castle and for level-0 buildings.
		NGUITools.SetActive(buildingInfoButton.gameObject, currentBuilding.pData != null 
							&& currentBuilding.data.ID != (int)ID.Map
							&& currentBuilding.data.ID != (int)ID.Castle
							&& currentBuilding.pData.level != 0);
		NGUITools.SetActive(buildingCancelButton.gameObject, upgrading);
		// Interact needs a handler, and either the Map or a building of level above 0.
		NGUITools.SetActive(buildingInteractButton.gameObject, onBuildingInteract != null
							&& (currentBuilding.data.ID == (int)ID.Map
							|| currentBuilding.pData != null && currentBuilding.pData.level != 0));
		// The portal defense button appears only on the Map, once the defense tutorial entry
		// exists and is true.
		NGUITools.SetActive(portalDefenseButton.gameObject, currentBuilding.data.ID == (int)ID.Map && PPlayer.tutorialComplete.ContainsKey(TutorialLines.defTutor) && PPlayer.tutorialComplete[TutorialLines.defTutor]);
		// Mines show their resource icon and a live count refreshed each tick. Removing before
		// adding keeps a single onTick subscription across repeated refreshes.
		if (currentBuilding as Mine)
		{
			SetInteractionIcon(resCollectIcon, resourceSprite[(int)(currentBuilding as Mine).data.resorceType - 1]);
			NGUITools.SetActive(resCollectIcon.gameObject, true);
			NGUITools.SetActive(mineResourceCountLabel.gameObject, true);
			NGUITools.SetActive(interactionIcon.gameObject, false);
			RefreshMineResourceLabel();
			Production.onTick -= RefreshMineResourceLabel;
			Production.onTick += RefreshMineResourceLabel;

		}
		else 
		{
			SetInteractionIcon(interactionIcon, currentBuilding.data.interactIcon);
			NGUITools.SetActive(resCollectIcon.gameObject, false);
			NGUITools.SetActive(mineResourceCountLabel.gameObject, false);
			NGUITools.SetActive(interactionIcon.gameObject, true);
		}

		// While upgrading or busy, the boost price is refreshed each tick, again subscribed once,
		// and the finish button is shown.
		if (currentBuilding.pData != null && (upgrading || busy))
		{
			RefreshBoostLabel();
			Production.onTick -= RefreshBoostLabel;
			Production.onTick += RefreshBoostLabel;
			NGUITools.SetActive(buildingUpgradeFinishButton.gameObject, true);
		}
		else
			NGUITools.SetActive(buildingUpgradeFinishButton.gameObject, false);
		// Refresh buttons order after buildingUpgradeFinish visibility change
		SelectionMenuResetButtonsPositions();
		buildingSelectionGrid.Reposition();


		// The passed handler replaces the previous chain. When hiding is requested, HideSelectMenu
		// and HideBuildingTitle are appended, so they run after the handler.
		this.onBuildingInteract = onBuildingInteract;
		if (hideSelectionMenuOnInteract)
		{
			this.onBuildingInteract += HideSelectMenu;
			this.onBuildingInteract += FloatingGUI.instance.HideBuildingTitle;
		}
	}

	private void RefreshMineResourceLabel()
	{
		// Unsubscribes itself once the selection is gone or is not a mine, so a stale tick handler
		// does nothing after deselection.
		if(currentBuilding == null || currentBuilding.pData == null || currentBuilding as Mine == null)
		{
			Production.onTick -= RefreshMineResourceLabel;
			return;
		}
		mineResourceCountLabel.text = (currentBuilding.pData as PMine).resourceAmount.ToString();
	}

	private void RefreshBoostLabel()
	{
		if (currentBuilding == null || currentBuilding.pData == null)
		{
			Production.onTick -= RefreshBoostLabel;
			return;
		}
		// When the work has ended, this unsubscribes and rebuilds the menu, which hides the finish
		// button and the boost price.
		bool upgrading = Production.BuildingIsCurrentlyUpgrading(currentBuilding.pData);
		bool busy = Production.BuildingIsCurrentlyBusy(currentBuilding.pData);
		if (!upgrading && !busy)
		{
			Production.onTick -= RefreshBoostLabel;
			RefreshBuildingMenu(currentBuilding.pData);
			return;
		}

		// An upgrade price takes precedence. Otherwise the price comes from the building's own
		// timer, chosen by the pData type.
		if (upgrading)
		{
			buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetBuildingUpgradeTime(currentBuilding.pData)).ToString();
			return;
		}
	
		if(currentBuilding.pData as PHeroCamp != null)
			buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetHeroRespawnTime(currentBuilding.pData as PHeroCamp)).ToString();
		if(currentBuilding.pData as PLab != null)
			buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetUnitUpgradeTime(currentBuilding.pData as PLab)).ToString();
		if(currentBuilding.pData as PMageTower != null)
			buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetSpellUpgradeTime(currentBuilding.pData as PMageTower)).ToString();
		if(currentBuilding.pData as PBarrack != null)
			buildingBoostLabel.text = Production.GetTimeGemPrice(Production.GetCurrentUnitTrainingTime(currentBuilding.pData as PBarrack)).ToString();
	}

	void HideSelectMenu()
	{
		// Clears every camera hook and tick subscription installed by SelectBuilding and
		// SetBuildingSelectionMenu before fading the panel out.
		gameCamera.onTryObjectDrag = null;
		gameCamera.onDragCellProgress = null;
		gameCamera.onDragEnd = null;
		gameCamera.onClick = null;
		Production.onTick -= RefreshBoostLabel;
		Production.onTick -= RefreshMineResourceLabel;

		buildingSelectionTweener.PlayReverse();
	}

	private Transform OnTryBuildingDrag(out Vector3 dragPoint)
	{
		// Returns the transform to drag, or null when the hit is not the selected building.
		if (currentBuilding == null)
		{
			dragPoint = Vector3.zero;
			return null;
		}
		// onClick is re-installed because a drag attempt follows a press, and the
		// deselect-on-click behaviour must stay in place.
		gameCamera.onClick = AutoDeselect;
		Ray ray = gameCamera.camera.ScreenPointToRay(Input.mousePosition);
		// Ray length is 500 units against clickable and ground layers.
		RaycastHit[] hits = Physics.RaycastAll(ray, 500, LayersManager.clickableMask | LayersManager.groundMask);
		foreach(RaycastHit hit in hits)
		{
			// First pass: the ground collider that is the building's parent, so the whole ground
			// piece is dragged.
			if(LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.groundMask) 
				&& hit.collider.gameObject == currentBuilding.transform.parent.gameObject)
			{
				currentBuilding.Interrupt();
				dragPoint = hit.point;
				buildingOrigin = hit.collider.bounds.center;
				buildingTransformOrigin = hit.collider.transform.position;
				return hit.collider.transform;
			}
		}
		// Second pass: the building's own clickable collider, used only when its parent is not on
		// the ground layer.
		foreach(RaycastHit hit in hits)
		{
			if(LayersManager.IsInLayerMask(hit.collider.gameObject, LayersManager.clickableMask)
				&& hit.collider.gameObject == currentBuilding.transform.gameObject 
				&& !LayersManager.IsInLayerMask(hit.collider.transform.parent.gameObject,LayersManager.groundMask))
			{
				currentBuilding.Interrupt();
				dragPoint = hit.point;
				buildingOrigin = hit.collider.bounds.center;
				buildingTransformOrigin = hit.collider.transform.position;
				return hit.collider.transform;
			}
		}
		dragPoint = Vector3.zero;
		return null;
	}
	
	public void AutoDeselect()
	{
		// While a construction is pending, a click elsewhere keeps it selected.
		if (currentConstruction)
			return;
		DeselectCurrentBuilding();
		HideSelectMenu();
	}
	
	bool OnBuildingDragProgress()
	{
		// Get the nodes inside the graph
		GridGraph gg = AstarPath.active.graphs[0] as GridGraph;
		// The current node size is needed by GetBorderBounds below.
		nodeSize = gg.nodeSize;
		// The moved space is the parent when it is ground, else the building itself, the same
		// choice OnTryBuildingDrag made.
		Transform thisSpace = LayersManager.IsInLayerMask(currentBuilding.transform.parent.gameObject, LayersManager.groundMask) ? currentBuilding.transform.parent : currentBuilding.transform;
		// Nodes under the start position are excluded from both tests, since the graph is
		// rescanned only after a successful drop. A new construction has no start footprint, so
		// the list is empty.
		var originIsland = !currentConstruction ? gg.GetNodesInArea( GetIslandBounds(thisSpace, buildingOrigin)) : new List<GraphNode>();
		// Border box = collider size grown by one node on each side: a 2x2 collider with node size
		// 1 gives a 4x4 box. Footprint nodes are removed from it below, leaving the ring.
		var border = gg.GetNodesInArea(GetBorderBounds(thisSpace));
		var thisIsland = gg.GetNodesInArea(GetIslandBounds(thisSpace));
		foreach(var node in thisIsland)
		{
			// Removing footprint nodes from the border leaves only the surrounding ring for the
			// second test.
			border.Remove(node);
			// Any walkable footprint node outside the start footprint rejects the spot.
			if(node.Walkable && !originIsland.Contains(node))
			{
				allow = false;
				return false;
			}
		}
		// The spot is accepted only if at least one ring node is walkable and outside the start
		// footprint.
		bool buildable = false;
		foreach(var node in border)
		{
			if(node.Walkable && !originIsland.Contains(node))
			{
				buildable = true;
				break;
			}
		}
		allow = buildable;
		return buildable;
	}

	Bounds GetBorderBounds(Transform t)
	{
		// Uses the BoxCollider's local size, not its world bounds, with height 1.
		Vector3 size = (t.collider as BoxCollider).size;
		return new Bounds(t.collider.bounds.center, new Vector3(size.x + nodeSize*2, 1, size.z + nodeSize*2));
	}

	Bounds GetIslandBounds(Transform t)
	{
		// World bounds of the collider at its current position.
		return t.collider.bounds;
	}

	private Bounds GetIslandBounds(Transform t, Vector3 center)
	{
		// The collider's local size centred at a given point, the start centre when used for the
		// origin island.
		Vector3 size = (t.collider as BoxCollider).size;
		return new Bounds(center, new Vector3(size.x, size.y, size.z));
	}
	
	void OnBuildingDragEnd()
	{
		// A pending construction is only recoloured by the placement test on drop. Nothing is
		// saved until ConfirmConstruction.
		if (currentConstruction)
		{
			GameCamera.ChangeBuildingColor(currentConstructionTransform.parent, OnBuildingDragProgress());
			return;
		}
		Transform thisSpace = LayersManager.IsInLayerMask(currentBuilding.transform.parent.gameObject, LayersManager.groundMask) ? currentBuilding.transform.parent : currentBuilding.transform;
		// The pathfinding graph is rescanned and the new place saved only when the building really
		// moved to an allowed spot. In every other case the transform snaps back to where the drag
		// started, so a rejected drop leaves nothing behind.
		if(allow && thisSpace.position != buildingTransformOrigin)
		{
			AstarPath.active.Scan();
			currentBuilding.saveProfile();
		}
		else
			thisSpace.position = buildingTransformOrigin;
	}

	public void ShowMapMenu()
	{
		HideSelectMenu();
		// Prev and next arrows page episodes, and closing runs HideMapMenu.
		scrollMenu.Show(false, true, false, true, PrevEpisode, NextEpisode, HideMapMenu);

		mapMenuToggle.value = true;

		// Removing before adding keeps a single tick subscription. Both the icons and the labels
		// are rebuilt every tick, so unlock timers count down.
		Production.onTick -= ShowEpisodeMap;
		Production.onTick -= RefreshMapLabels;

		ShowEpisodeMap();
		Production.onTick += ShowEpisodeMap;
		RefreshMapLabels();
		Production.onTick += RefreshMapLabels;
		scrollMenu.ShowPrevNext(prevEpisodeIsAvailable, nextEpisodeIsAvailable);
	}

	public void RefreshMapLabels()
	{
		// Shows the Token balance and the current episode's localized name.
		navcoinLabel.text = PPlayer.resources[ResourceType.Token].ToString();
		scrollMenu.titleLabel.localize.key = Static.instance.story.episodes[episodeIndex].name;
		scrollMenu.titleLabel.Localize();
	}

	public void HideMapMenu()
	{
		Production.onTick -= ShowEpisodeMap;
		Production.onTick -= RefreshMapLabels;
		// Resetting to -1 makes the next ShowEpisodeMap destroy and rebuild the map instance.
		lastShownEpisode = -1;
		mapMenuToggle.value = false;

		DeselectCurrentBuilding();
	}

	public void EpisodeButton(int i)
	{
		// i is a path node index. A negative i uses the episode's random scene name and the gold
		// random unlock price.
		string scenId = ExploreSManager.getScenID(episodeIndex, i);
		IslandIcon.IconState state = IslandIcon.IconState.locked;
		// Before the randomMapLock progress is reached, every entry counts as active. After it, an
		// entry is active only while its unlock timestamp is in the future; expired entries are
		// removed.
		if(!Player.checkProgress(Static.instance.story.randomMapLock))
		{
			state = IslandIcon.IconState.active;
		}
		else if (PPlayer.scenariosUnlock.ContainsKey(scenId) )
		{
			if(PPlayer.scenariosUnlock[scenId] > Production.currentTimestamp)
				state = IslandIcon.IconState.active;
			else
			{
				PPlayer.scenariosUnlock.Remove(scenId);
				// A negative-index entry also loses its saved scenario when its unlock expires.
				if (i<0) PPlayer.savedScenarios.Remove(scenId);
			}
		}

		// A locked entry is paid for. unlockWait records (episode, i) so Player.unlockEpisode
		// knows what was bought.
		if(state == IslandIcon.IconState.locked)
		{
			EnumDictionary price = new EnumDictionary();
			if (i>=0)
				price[ResourceType.Token] = Static.instance.story.episodes[episodeIndex].pathNodes[i].navPrice;
			else
				price[ResourceType.Gold] = GamePricing.randomUnlockPrice;
			// x holds the episode and y the node index; the negative random index is kept.
			Static.instance.Player.unlockWait = new Vector2(episodeIndex, i);
			Production.instance.Pay(price, Static.instance.Player.unlockEpisode);
		}
		else
		{
			// An active entry is refused while Production reports no army.
			if (Production.noArmy)
			{
				TextGUI.instance.ShowMessage("gui_warning_noarmy", TextGUI.Colors.Red);
				return;
			}

			string level = i>= 0?Static.instance.story.episodes[episodeIndex].pathNodes[i].sceneName : 
								Static.instance.story.episodes[episodeIndex].randomSceneName;

			// A node with no scene name falls back to the "ExploreNextGen" scene.
			var param = new SceneParam {sceneName = string.IsNullOrEmpty(level) ? "ExploreNextGen" : level};
			// The explore manager fields are set before the load so the next scene knows which
			// episode and node it runs.
			ExploreSManager.currentEpisode = episodeIndex;
			ExploreSManager.currentLevel = i;

			HideMapMenu();
			Static.instance.LoadScene(param);
		}
	}

	public void ShowEpisodeMap()
	{
		// The map prefab is re-instantiated only when the episode changed or no instance exists.
		// Otherwise the existing icons are only updated.
		if(episodeMapInstance && episodeIndex != lastShownEpisode)
		{
			Destroy(episodeMapInstance);
			episodeMapInstance = null;
		}
		if(episodeMapInstance == null)
		{
			episodeMapInstance = (GameObject)Instantiate(Static.instance.story.episodes[episodeIndex].mapPrefab);
			episodeMapInstance.transform.parent = mapNode;
			episodeMapInstance.transform.localPosition = Vector3.zero;
			episodeMapInstance.transform.localScale = Vector3.one;
			lastShownEpisode = episodeIndex;
		}

		// Each icon is classed per levelIndex, the same way as in EpisodeButton, then overridden
		// by progress below.
		IslandIcon[] icons = episodeMapInstance.GetComponentsInChildren<IslandIcon>();
		for (int i = 0; i < icons.Length; i++) 
		{
			IslandIcon.IconState state = IslandIcon.IconState.locked;
			string ScenId = ExploreSManager.getScenID(episodeIndex, icons[i].levelIndex);
			if(!Player.checkProgress(Static.instance.story.randomMapLock))
			{
				state = IslandIcon.IconState.active;
			}
			else if (PPlayer.scenariosUnlock.ContainsKey(ScenId) )
			{
				if(PPlayer.scenariosUnlock[ScenId] > Production.currentTimestamp)
					state = IslandIcon.IconState.active;
				else
				{
					PPlayer.scenariosUnlock.Remove(ScenId);
				}
			}
			else if (icons[i].levelIndex < 0) PPlayer.savedScenarios.Remove(ScenId);

			// Overrides in order: negative-index icons are hidden before the lock is reached. With
			// progress 3, index 1 is complete, 5 is a project, and 3 keeps its unlock state.
			if (icons[i].levelIndex < 0 &&  !Player.checkProgress(Static.instance.story.randomMapLock))
			{
				state = IslandIcon.IconState.hidden;
			}
			else if(icons[i].levelIndex >= 0 && icons[i].levelIndex < PPlayer.episodeProgress[episodeIndex])
			{
				state = IslandIcon.IconState.complete;
			}
			else if(icons[i].levelIndex > PPlayer.episodeProgress[episodeIndex])
			{
				state = IslandIcon.IconState.project;
			}
			// Price -1 means none. An active entry past the lock shows seconds left until its
			// unlock timestamp; a locked entry shows the node's navPrice or the random unlock
			// price.
			int price = -1;
			if (state == IslandIcon.IconState.active && Player.checkProgress(Static.instance.story.randomMapLock))
			{
				price = (int)(PPlayer.scenariosUnlock[ScenId] - Production.currentTimestamp);
			}
			else if(state == IslandIcon.IconState.locked)
			{
				if (icons[i].levelIndex >= 0)
					price = Static.instance.story.episodes[episodeIndex].pathNodes[icons[i].levelIndex].navPrice;
				else
					price = GamePricing.randomUnlockPrice;
			}
			// Path icons and negative-index icons use different resourceSprite entries for their
			// price icon.
			icons[i].SetIsland(state, price, icons[i].levelIndex >= 0?this.resourceSprite[5]:this.resourceSprite[3]);
		}
		NGUITools.SetActive(episodeMapInstance.gameObject, true);
	}


	/// <summary>
	/// Paging is bounded to episode indices from 0 to unlockedEpisodesCount - 1.
	/// </summary>
	private bool prevEpisodeIsAvailable {get { return episodeIndex > 0;}}
	private bool nextEpisodeIsAvailable {get { return episodeIndex < unlockedEpisodesCount - 1; }}

	/// <summary>
	/// With 5 episodes and unlockedEpisode 2, the count is 3, so indices 0 to 2 can be shown.
	/// </summary>
	private int unlockedEpisodesCount {get {return Mathf.Min(Static.instance.story.episodes.Count, Player.unlockedEpisode + 1); }}

	public void PrevEpisode()
	{
		// After a step, the labels, the map and the arrow states are rebuilt for the new index.
		if (prevEpisodeIsAvailable)
		{
			--episodeIndex;
			RefreshMapLabels();
			ShowEpisodeMap();
			scrollMenu.ShowPrevNext(prevEpisodeIsAvailable, nextEpisodeIsAvailable);
		}
	}

	public void NextEpisode()
	{
		if (nextEpisodeIsAvailable)
		{
			++episodeIndex;
			RefreshMapLabels();
			ShowEpisodeMap();
			scrollMenu.ShowPrevNext(prevEpisodeIsAvailable, nextEpisodeIsAvailable);
		}
	}


	// Menus switchers ===========================================>
	public void ShowCityMenu()
	{
		// Entering the city closes the combat and explore menus first, so only the city toggle
		// stays on.
		HideCombatFinalMenu();
		HideCombatMenu();
		HideExploreMenu();

		ShowResourceBars();
		cityMenuToggle.value = true;
		// The map opens at the highest unlocked episode each time the city is shown.
		episodeIndex = Player.unlockedEpisode;
		NGUITools.SetActive(buildingSelectionPanel.gameObject, false);
		Production.InitialSetup();
	}

	// Menu which is shown in combat, cities and explored areas
	public void ShowResourceBars(bool enabled = true)
	{
		// Removing before adding keeps one onResourceChange subscription. Hiding only
		// unsubscribes.
		NGUITools.SetActive(resourceBarsRoot, enabled);
		if (enabled)
		{
			Production.onResourceChange -= this.ResourceChange;
			Production.onResourceChange += this.ResourceChange;
			RefreshResourceBars();
			RefreshResourceBarsLimits();
		}
		else
			Production.onResourceChange -= this.ResourceChange;
	}

	public void RefreshResourceBars()
	{
		foreach (var pair in PPlayer.resources)
		{
			// Bar index is type - 1; types beyond the bar array are skipped.
			int typeIndex = (int)pair.Key - 1;
			if (typeIndex < cityResourceBars.Length)
				cityResourceBars[typeIndex].InstantSet(pair.Value);
		}
	}

	public void RefreshResourceBarsLimits()
	{
		foreach (var pair in PPlayer.resources)
		{
			int typeIndex = (int)pair.Key - 1;
			if (typeIndex < cityResourceBars.Length)
			{
				// The limit is set before NewValue so the new value is shown against the current
				// limit.
				cityResourceBars[typeIndex].SetLimit(Production.resourceLimits[pair.Key]);
				cityResourceBars[typeIndex].NewValue(pair.Value);
			}
		}
	}

	public void HideCityMenu()
	{
		scrollMenu.HideInstant();

		cityMenuToggle.value = false;
	}

	private void ResourceChange(ResourceType type, int newValue)
	{
		// (int)type <= Length is the same bound as index type - 1 < Length.
		if ((int)type <= cityResourceBars.Length)
			cityResourceBars [(int)type - 1].NewValue (newValue);
	}

	public void MineCollect()
	{
		MineCollect(currentBuilding as Mine);
	}

	public void MineCollect(Mine mine)
	{
		if (mine == null)
			return;
		// The collected amount drives the particle burst; zero spawns none because of the
		// spawner's early return.
		int amount = Production.ReceiveResources(mine.pMine);

		SpawnResourceParticles(mine.transform.position, amount, mine.type);
	}


	public void ShowMageTowerMenu()
	{
		// No paging arrows here; closing runs HideMageTowerMenu.
		scrollMenu.Show(false, true, false, true, null, null, HideMageTowerMenu);

		mageTowerToggle.value = true;

		RefreshMageTowerLabels();
	}

	public void HideMageTowerMenu()
	{
		DeselectCurrentBuilding();
	}

	private void RefreshMageTowerLabels()
	{
		scrollMenu.titleLabel.localize.key = "gui_magetower_title";
		scrollMenu.titleLabel.Localize();
		// The tower's level is appended to the localized title.
		scrollMenu.AddTitleData(Production.mageTower.level);
		List<CitySpellData> spells = Item.GetAll<CitySpellData>();
		// Known spells follow CitySpellData order, the order ClearSpellSlot relies on when finding
		// an icon by spell ID.
		kSpellIcons.RefreshList(spells.Count);

		// build list of known spells
		for (int i = 0; i < spells.Count; i++)
		{
			KnownSpellIcon icon = kSpellIcons.list[i].GetComponent<KnownSpellIcon>();
			// Available spells get info and add callbacks plus an owned flag; unavailable ones
			// show the inactive icon only.
			if (Player.SpellIsAvailable(spells[i]))
				icon.Set(i, true, spells[i].activIcon, SpellInfo, AddSpell, player.HasThisSpell(spells[i].ID), spells[i].ID);
			else
				icon.Set(i, false, spells[i].noactivIcon);
		}

		// build list of available spells
		RefreshAvailableSpellsLabel();
		MageTowerData mtData = Item.GetAll<MageTowerData>()[0];
		// At most 6 slot icons are shown, even if numSlots lists more.
		aSpellIcons.RefreshList(Mathf.Min(mtData.numSlots.Count, 6));
		int spellSlots = player.spellSlots;
		for (int i = 0; i < aSpellIcons.list.Count; i++)
		{
			AvailableSpellIcon icon = aSpellIcons.list[i].GetComponent<AvailableSpellIcon>();
			// Slots at or beyond player.spellSlots are locked, and their label is formatted with
			// that slot's numSlots entry.
			if (i >= spellSlots)
			{
				// not enough top level of magetower for this slot
				icon.Set(i, false);

				icon.requirementLabel.localize.key = "gui_magetower_prereq";
				icon.requirementLabel.Localize();
				icon.requirementLabel.text = string.Format(icon.requirementLabel.text, mtData.numSlots[i]);
			}
			else if (Production.mageTower.availableSpells[i] == 0)
				// slot is empty
				icon.Set(i, true);
			else
				// slot has a spell
				icon.Set(i, true, spells.Find(s => s.ID == Production.mageTower.availableSpells[i]).activIcon, ClearSpellSlot, Production.mageTower.availableSpells[i]);
		}
	}

	private void RefreshAvailableSpellsLabel()
	{
		availableSpellsLabel.localize.key = "gui_magetower_available_spells";
		availableSpellsLabel.Localize();
		availableSpellsLabel.text = string.Format(availableSpellsLabel.text, player.availableSpellsCount, player.spellSlots);
	}

	private void ClearSpellSlot(int index)
	{
		// The known icon is found before the slot is zeroed, because the lookup reads the spell ID
		// stored in that slot.
		int kIndex = Item.GetAll<CitySpellData>().FindIndex(s => s.ID == Production.mageTower.availableSpells[index]);
		KnownSpellIcon kIcon = kSpellIcons.list[kIndex].GetComponent<KnownSpellIcon>();
		kIcon.activeSprite.enabled = false;

		// 0 marks an empty slot throughout the tower and combat code.
		Production.mageTower.availableSpells[index] = 0;

		AvailableSpellIcon aIcon = aSpellIcons.list[index].GetComponent<AvailableSpellIcon>();
		aIcon.animation.Play("SpellIconDisappear");

		RefreshAvailableSpellsLabel();
	}

	private void SpellInfo(int id)
	{
		// returnFunc makes the info window come back to the mage tower when closed.
		GUIInfoWindow.instance.returnFunc = ShowMageTowerMenu;
		GUIInfoWindow.instance.Show(id);
	}

	private void AddSpell(int id)
	{
		if (player.HasThisSpell(id))
		{
			TextGUI.instance.ShowMessage("gui_warning_spellisavailable", TextGUI.Colors.Red);
			return;
		}

		// Takes the first empty slot below spellSlots: with slots [7,0,0] and spellSlots 2, the
		// spell goes into slot 1.
		int slot = -1;
		for (int i = 0; i < player.spellSlots; i++)
			if (Production.mageTower.availableSpells[i] == 0)
			{
				slot = i;
				break;
			}
		if (slot == -1)
		{
			TextGUI.instance.ShowMessage("gui_warning_noavailableslots", TextGUI.Colors.Red);
			return;
		}
		// The slot is written before the refresh, so the rebuilt list shows the spell in place.
		Production.mageTower.availableSpells[slot] = id;
		aSpellIcons.list[slot].GetComponent<AvailableSpellIcon>().PlayAppearAnimation();
		RefreshMageTowerLabels();
	}

	public void ShowCastleMenu()
	{
		GUIInfoWindow.instance.Show(currentBuilding.pData, true, GUIInfoWindow.GUIInfoWindowMode.Castle);
	}

	public void ShowShopMenu()
	{
		if (currentConstruction)
			CancelConstruction();
		DeselectCurrentBuilding();
		HideSelectMenu();
		scrollMenu.Show(false, true, false, true, null, null, HideShopMenu);
		shopToggle.value = true;


		RefreshShopLabels();
		// Assignment replaces any earlier onPress handlers; the scroll reset is then added after
		// the label refresh.
		BuildingCategory.onPress = this.RefreshShopLabels;
        BuildingCategory.onPress += this.ResetShopScrollView;
	}

    public void HideShopMenu()
    {
    }

    public void RefreshShopLabels()
    {
		// The title key is the name of the active filter.
		scrollMenu.titleLabel.localize.key = BuildingCategory.activeFilter.ToString();
		scrollMenu.titleLabel.Localize();
		RefreshFilteredBuildingList();
        buildingCards.RefreshList(filteredBuildingList.Count);
		if (filteredBuildingList.Count > 0)
		{
			for (int i = 0; i < filteredBuildingList.Count; i++)
			{
                BuildingCard card = buildingCards.list[i] as BuildingCard;
				card.Set(i, this.BuyBuilding, filteredBuildingList[i]);
			}
		}
	}

    private void ResetShopScrollView()
    {
        buildingCards.scrollView.SetDragAmount(0, 0, false);
    }

	private void RefreshFilteredBuildingList()
	{
		List<CityBuildingData> list = Item.GetAll<CityBuildingData>();
		filteredBuildingList = new List<CityBuildingData>();
		foreach (var item in list)
		{
			if (item.category == BuildingCategory.activeFilter)
				filteredBuildingList.Add(item);
		}
	}

	public void BuyBuilding (int index)
	{
		// index is the card position, which matches filteredBuildingList order.
		CityBuildingData buildingData = filteredBuildingList[index];
		HideSelectMenu();
        scrollMenu.CloseButton();

		// Spawns the building as a ghost and records it as the pending construction before any
		// placement test runs.
		currentConstructionUnit = Static.instance.uManager.spawn(buildingData, 0, false, true);
		currentConstructionTransform = currentConstructionUnit.transform;
		currentConstruction = currentConstructionUnit as CityBuilding;

		// Placement searches for a free spot before selection, so the camera centres on the final
		// position.
		PlaceNewConstruction();

		SelectConstruction(currentConstruction);
		FloatingGUI.instance.ShowConstructionMenu(currentConstruction);
		HideShopMenu();
		// The ghost is coloured by the placement result and raised 200 in draw order;
		// ConfirmConstructionApply lowers it by 200 again.
		GameCamera.ChangeBuildingColor(currentConstructionTransform.parent, OnBuildingDragProgress());
		GameCamera.ModifyOrder(currentConstructionTransform.parent, 200);
	}

	private void PlaceNewConstruction()
	{
		// find the first empty place
		int left = 0;
		int forward = 0;
		int back = 0;
		int x = 0;
		int ring = 0;
		int y = 0;
		// The ghost starts at (0,0), but that point is never tested; the search begins with ring
		// 1.
		currentConstructionTransform.parent.position = new Vector3(x, 0, y);
		// Tests rings 1 to 50 in world units: the row at y = -ring, the row at y = ring, then the
		// columns at x = -ring and x = ring. If no ring fits, the ghost stays at the last tested
		// position.
		while (ring < 50)
		{
			// ring is the ring's distance from the origin
			left--;
			back--;
			ring++;
			forward++;

			// reset y coordinate - front line
			y = back;
			// start at x = 0 -s.e. need to starts at center
			x = 0;
			// The right half of the row is scanned first (x from 0 up to ring), then the left half (x
			// from 0 down to left). For ring = 2 that gives x = 0,1,2,0,-1,-2. Zero is tried twice.
			for (; x<=ring; x++)
				if (TryPlaceNewConstruction(new Vector3(x, 0, y)))
					return;
			x=0;
			for (; x >= left; x--)
				if (TryPlaceNewConstruction(new Vector3(x, 0, y)))
					return;
			
			// set y coordinate to back line
			y = forward;
			// start from right
			x = 0;
			for (; x<=ring; x++)
				if (TryPlaceNewConstruction(new Vector3(x, 0, y)))
					return;
			x=0;
			for (; x >= left; x--)
				if (TryPlaceNewConstruction(new Vector3(x, 0, y)))
					return;
			
			// set x coordinate to left line
			x = left;
			// start from bottom
			y = 0;
			for (; y<=forward; y++)
				if (TryPlaceNewConstruction(new Vector3(x, 0, y)))
					return;
			y=0;
			for (; y >= back; y--)
				if (TryPlaceNewConstruction(new Vector3(x, 0, y)))
					return;

			// set x coordinate to right line
			x = ring;
			// start from bottom
			y = 0;
			for (; y<=forward; y++)
				if (TryPlaceNewConstruction(new Vector3(x, 0, y)))
					return;
			y=0;
			for (; y >= back; y--)
				if (TryPlaceNewConstruction(new Vector3(x, 0, y)))
					return;
		}
	}

	private bool TryPlaceNewConstruction(Vector3 position)
	{
		// Moves the ghost root to the candidate point and runs the same test as
		// OnBuildingDragProgress. The ghost stays there and allow keeps the result.
		currentConstructionTransform.parent.position = position;
		// Get the nodes inside the graph
		GridGraph gg = AstarPath.active.graphs[0] as GridGraph;
		nodeSize = gg.nodeSize;
		Transform thisSpace = currentConstructionTransform.parent;
		// During construction placement currentConstruction is set, so the origin island is empty.
		var originIsland = !currentConstruction ? gg.GetNodesInArea(GetIslandBounds(thisSpace, buildingOrigin)) : new List<GraphNode>();
		var border = gg.GetNodesInArea(GetBorderBounds(thisSpace));
		var thisIsland = gg.GetNodesInArea(GetIslandBounds(thisSpace));
		foreach(var node in thisIsland)
		{
			border.Remove(node);
			if(node.Walkable && !originIsland.Contains(node))
			{
				allow = false;
				return false;
			}
		}
		bool buildable = false;
		foreach(var node in border)
		{
			if(node.Walkable && !originIsland.Contains(node))
			{
				buildable = true;
				break;
			}
		}
		allow = buildable;
		return buildable;
	}

	public void CancelConstruction()
	{
		// Runs only while Production.onBuildingUpgradeStarted has no subscribers.
		if (Production.onBuildingUpgradeStarted == null)
		{
			FloatingGUI.instance.HideConstructionMenu();
			// The whole ghost root is destroyed immediately, not at the end of the frame.
			if (currentConstructionTransform)
				DestroyImmediate(currentConstructionTransform.parent.gameObject);
			currentConstruction = null;
		}
	}

	public void ConfirmConstruction()
	{
		// Placement is checked again at the current spot before the price dialog opens.
		if (!OnBuildingDragProgress())
		{
			TextGUI.instance.ShowMessage("gui_warning_wrongplace", TextGUI.Colors.Red);
			return;
		}
		// Offers the first price entry; confirm runs ConfirmConstructionApply, cancel runs
		// CancelConstruction.
		GUIInfoWindow.instance.SetToBuildingUpgrade(null, (currentConstructionUnit.data as CityBuildingData).price[0], ConfirmConstructionApply, CancelConstruction);
	}

	private void ConfirmConstructionApply()
	{
		// Order matters: the unit is saved and made the current building first, because
		// BuildingUpgrade below reads currentBuilding.pData.
		currentConstructionUnit.saveProfile();
		currentBuilding = currentConstructionUnit as CityBuilding;
		GameCamera.ModifyOrder(currentConstructionTransform.parent, -200);
		GameCamera.ChangeBuildingColor(currentConstructionTransform.parent, Color.white);
		FloatingGUI.instance.HideConstructionMenu();
		// The construction fields are cleared before HideSelectMenu and the rescan, so later
		// clicks and drags treat it as a normal building.
		currentConstructionTransform = null;
		currentConstruction = null;
		HideSelectMenu();
		// Rescanning makes the new building's footprint count in later placement tests.
		AstarPath.active.Scan();
		// Level 0 plus BuildingUpgrade starts the first build through the upgrade path.
		currentConstructionUnit.level = 0;
		BuildingUpgrade();
		DeselectCurrentBuilding();
	}

	public void CleanUp(CityBuilding cb)
	{
		// Closes the menu only if the removed building is the selected one.
		if(cb == currentBuilding)
			HideSelectMenu();
		// The root is deactivated before DestroyImmediate, and the graph is rescanned after it so
		// the freed nodes count.
		cb.transform.parent.gameObject.SetActive(false);
		DestroyImmediate(cb.transform.parent.gameObject);
		AstarPath.active.Scan();
	}

	public void SelectConstruction(CityBuilding cb)
	{
		DeselectCurrentBuilding();
		currentBuilding = cb;
		SelectBuilding(false);
		// The camera aims 4 × zoom units below the building centre.
		Static.instance.MainCamera.Show(cb.centerPosition - Vector3.up*4*GameCamera.zoom );
	}

	public void ShowBankMenu()
	{
		if (currentConstruction)
			CancelConstruction();
		DeselectCurrentBuilding();
		HideSelectMenu();
		scrollMenu.Show(false, true, false, true, null, null, HideBankMenu);
		bankToggle.value = true;

		RefreshBankLabels();
	}

	public void HideBankMenu()
	{

	}

	public void RefreshBankLabels()
	{
		scrollMenu.titleLabel.localize.key = "gui_bank_title";
		scrollMenu.titleLabel.Localize();

		// Five cards are shown; they stay unfilled until IABController exists.
		gemCards.RefreshList(5);
		if(IABController.instance==null) return;
		for (int i = 0; i < gemCards.list.Count; i++)
		{
			// Card i shows purchase i, and BuyGems(i) buys the same entry.
			IAPurchase p = IABController.instance.purchases[i];
			(gemCards.list[i] as GemCard).Set(i, this.BuyGems, p.price, p.getBonus(), p.rubyCount, p.sticker);
		}
	}

	public void BuyGems(int id)
	{
		print("BuyGems(" + IABController.instance.purchases[id] + ")");
		IABController.instance.purchases[id].purchase();
	}

	public void ShowHeroInfo()
	{
		HeroCamp camp = currentBuilding as HeroCamp;
		// Shown only when the camp has a unit; the info window gets the hero data.
		if(camp && camp.pData.unit != null)
			GUIInfoWindow.instance.Show(camp.pData.hero, false, GUIInfoWindow.GUIInfoWindowMode.Unit);
	}

	public void ShowCombatFinalMenu(bool victory)
	{
		// Stopping by name matches StartCombat, which started the coroutine by name.
		StopCoroutine("CombatTimeUpdateCoroutine");
		HideDialogMenu();
		NGUITools.SetActive(timerLabel.cachedGameObject, false);
		combatEndButtonTweener.PlayReverse ();
		combatButtonPanelTweener.PlayReverse ();
		// stateChanged is true only on the first call while the toggle is off, so the panel
		// animation plays once per showing.
		bool stateChanged = !combatFinalToggle.value;
		combatFinalToggle.value = true;
		combatBottomPanelTweener.PlayReverse ();
		NGUITools.SetActive(combatFinalVictoryFold, victory);
		NGUITools.SetActive(combatFinalDefeatedFold, !victory);

		RefreshCombatFinalLabels();
		if (stateChanged)
		{
			NGUITools.SetActive(combatFinalDefeatedFold.transform.parent.gameObject, true);
			combatFinalDefeatedFold.transform.parent.animation.Play();
		}
	}

	public void HideCombatFinalMenu()
	{
		combatFinalToggle.value = false;
	}

	private void RefreshCombatFinalLabels()
	{
		BattleUManager uManager = Static.instance.uManager as BattleUManager;
		// Loot becomes an array ordered by resource type for BuildResourceList. The "no trophies"
		// label shows when its first slot stayed hidden.
		int [] resources = Production.ResourceDictionaryToArray(uManager.resourcesLoot);
		BuildResourceList(resources, trophiesIcons, trophiesLabels, trophiesResourcesGrid);
		NGUITools.SetActive(noTrophiesLabel.cachedGameObject, !trophiesIcons [0].cachedGameObject.activeInHierarchy);

		Dictionary<int, int> units = uManager.victims;

		// The casualties label is visible only when the victims dictionary is empty.
		combatFinalNoCasualtiesLabel.enabled = units.Count <= 0;

		// The list is sized for every victim entry, but only units found in CityUnitData fill
		// slots. Slots after iconIndex keep their old content.
		cUnitIcons.RefreshList(units.Count);
		int iconIndex = 0;
		foreach (var pair in units)
		{
			CityUnitData data = Item.GetAll<CityUnitData>().Find(s => s.ID == pair.Key);
			if (data != null)
			{
				(cUnitIcons.list[iconIndex] as UnitIcon).SetUnitIcon(iconIndex, pair.Value, data.activIcon);
				iconIndex++;
			}
		}
	}

	public void CombatFinalContinue()
    {
        if (onBattleFinalConfirm != null)
            onBattleFinalConfirm();
    }

	private void PauseCombatMenu()
	{
		// Pausing and resuming act only while the combat toggle is on. Resume is also skipped once
		// the final screen is shown, so a closing dialog does not restart a finished battle.
		if (!combatMenuToggle.value)
			return;

		BattleSManager sManager = Static.instance.sManager as BattleSManager;
		if (sManager)
			sManager.PauseCombat();

		NGUITools.SetActive(timerLabel.cachedGameObject, false);
		combatEndButtonTweener.PlayReverse ();
		combatBottomPanelTweener.PlayReverse ();
	}

	private void ResumeCombatMenu()
	{
		if (combatFinalToggle.value || !combatMenuToggle.value)
			return;

		BattleSManager sManager = Static.instance.sManager as BattleSManager;
		if (sManager)
			sManager.ResumeCombat();

		NGUITools.SetActive (timerLabel.cachedGameObject, true);
		combatEndButtonTweener.PlayForward ();
		combatBottomPanelTweener.PlayForward ();
	}

	public void ShowCombatMenu(bool defense = false)
	{
		// The label key depends on the mode: attack start, or, in defense, whether the wave
		// generator is still at its initial wave.
		this.defense = defense;
		if ( !defense )
		{
			attackLabel.localize.key = "gui_combat_start";
		}
		else
		{
			// If battle is in handler's initial state
			if((Static.instance.uManager as DefenseUManager).generator.initialWave)
				attackLabel.localize.key = "gui_def_start";
			else
				attackLabel.localize.key = "gui_def_continue";
		}
		attackLabel.Localize();

		// City resource bars and the timer are hidden, and every combat loot bar is zeroed for the
		// new battle.
		ShowResourceBars(false);
		NGUITools.SetActive(timerLabel.cachedGameObject, false);

		combatMenuToggle.value = true;

		// Tweens are reset before playing, so each battle starts from the initial panel state.
		combatBottomPanelTweener.ResetToBeginning ();
		combatButtonPanelTweener.ResetToBeginning ();
		combatButtonPanelTweener.PlayForward ();
		combatEndButtonTweener.PlayReverse ();
		for (int i = 0; i < combatResourceBars.Length; i++)
			combatResourceBars[i].InstantSet(0);
	}

	public void ShowAttackButtons()
	{
		// In defense there are no barrack or hero buttons. Spell buttons follow
		// player.availableSpellsCount.
		int barrackCount = defense ? 0 : Production.barracks.Count;
		int spellCount = player.availableSpellsCount;
		int heroAltarCount = defense ? 0 : player.availableHeroesCount;
		combatIcons.RefreshList(barrackCount);
		heroIcons.RefreshList(heroAltarCount);
		spellIcons.RefreshList(spellCount);
		combatBottomPanelTweener.PlayForward ();

		for (int i = 0; i < barrackCount; i++)
		{
			(combatIcons.list[i] as CombatIcon).SetCombatButton(i, barracksButtons[i], SpawnType.Barracks, 0);
			// A barrack with no units is marked done at once and counted as spawned.
			if (Production.barracks[i].units.Count < 1)
			{
				(combatIcons.list[i] as CombatIcon).Done();
				player.spawnedBarracks++;
			}
		}

		//Add mana
		int mana = (Static.instance.uManager as BattleUManager).mana;
		// onManaChanged is assigned, not added, so this GUI is the only listener set here.
		manaLabel.text = mana.ToString();
		(Static.instance.uManager as BattleUManager).onManaChanged = UpdateMana;


		// Spell buttons are packed: empty tower slots are skipped, so the button index can differ
		// from the slot index.
		int iconIndex = 0;
		if(Production.mageTower != null)
		{
			for (int i = 0; i < Production.mageTower.availableSpells.Length; i++)
			{
				if(Production.mageTower.availableSpells[i] == 0)
					continue;
				CitySpellData cs = Item.GetAll<CitySpellData>().Find(s =>s.ID == Production.mageTower.availableSpells[i]);
				// The cost rises by delta each time the spell was cast in this battle. For
				// example, manaReq 10 with delta 5 after 2 casts costs 20. spellSpawnCount is
				// indexed by tower slot, not by the button position iconIndex.
				int manaReq = cs.spell.manaReq + (Static.instance.uManager as BattleUManager).spellSpawnCount[i]*cs.spell.delta;

				(spellIcons.list[iconIndex] as CombatIcon).SetCombatButton(Production.mageTower.availableSpells[i], cs.activIcon, SpawnType.Magic, manaReq);
				(spellIcons.list[iconIndex] as CombatIcon).SetLabelColor(mana >= manaReq ? Color.white : Color.red);
				// Negative scale flips the icon on both axes.
				spellIcons.list[iconIndex].transform.localScale = new Vector3(-1f, -1f, 0f);
				iconIndex ++;
			}
		}

		if (spellCount == 0)
		{
			NGUITools.SetActive(manaLabel.cachedGameObject, false);
		}
		else
		{
			NGUITools.SetActive(manaLabel.cachedGameObject, true);
			// The mana label sits at y 60 when there are more than 4 spell buttons, otherwise at y
			// -25.
			manaLabel.transform.localPosition = spellCount > 4 ? new Vector3(manaLabel.transform.localPosition.x, 60, manaLabel.transform.localPosition.z) : new Vector3(manaLabel.transform.localPosition.x, -25, manaLabel.transform.localPosition.z);
			manaColorTweener.PlayReverse();
			manaScaleTweener.PlayReverse();
			manaIconScaleTweener.PlayReverse();
		}


		// Hero buttons follow the hero camp order; a camp with a positive respawn time gets a
		// button marked done.
		List<PHeroCamp> heroCamps = PItem.GetAll<PHeroCamp>();
		for(int i = 0; i < heroCamps.Count; i++)
		{
			CityUnitData unitData = Item.GetAll<CityUnitData>().Find(u => u.ID ==  heroCamps[i].hero.id);
			Debug.Log(Production.GetHeroRespawnTime(heroCamps[i]));
			float ressurect = Production.GetHeroRespawnTime(heroCamps[i]);
			if(unitData != null)
			{
				(heroIcons.list[i] as CombatIcon).SetCombatButton(i, unitData.activIcon, SpawnType.Hero, (int) ressurect);
				if(ressurect > 0f)
				{
					(heroIcons.list[i] as CombatIcon).Done();
				}
			}

		}
		// The explore menu toggle is turned off once the battle buttons are up.
		HideExploreMenu();
	}

	public void UpdateMana(int amount)
	{
		// Uses the same packing as ShowAttackButtons, so button iconIndex matches the spell shown
		// there.
		if(Production.mageTower == null)
			return;
		manaLabel.text = amount.ToString();
		int iconIndex = 0;
		for (int i = 0; i < Production.mageTower.availableSpells.Length; i++)
		{
			if(Production.mageTower.availableSpells[i] <= 0)
				continue;
			CitySpellData cs = Item.GetAll<CitySpellData>().Find(s =>s.ID == Production.mageTower.availableSpells[i]);
			int manaReq = cs.spell.manaReq + (Static.instance.uManager as BattleUManager).spellSpawnCount[i] * cs.spell.delta;
			(spellIcons.list[iconIndex] as CombatIcon).SetLabelText(manaReq);
			(spellIcons.list[iconIndex] as CombatIcon).SetLabelColor(amount >= manaReq ? Color.white : Color.red);
			iconIndex ++;
		}
	}

	public void UpdateLoot()
	{
		BattleUManager uManager = (Static.instance.uManager as BattleUManager);
		if (!uManager)
			return;
		// Bar i shows loot of resource type i + 1. Only changed values animate.
		for (int i = 0; i < combatResourceBars.Length; i++)
		{
			int res = uManager.resourcesLoot[(ResourceType)(i + 1)];
			if (combatResourceBars[i].value != res)
				combatResourceBars[i].NewValue(res);
		}
	}

	public void NoManaMessage()
	{
		// Restarting by name cancels a running pulse before starting a new one.
		StopCoroutine("NoManaPumpRoutine");
		StartCoroutine("NoManaPumpRoutine");
		TextGUI.instance.ShowMessage("gui_warning_nomana", TextGUI.Colors.Red);
	}

	void GainMana()
	{
		StopCoroutine("GainManaPumpRoutine");
		StartCoroutine("GainManaPumpRoutine");
	}

	private IEnumerator NoManaPumpRoutine()
	{
		manaColorTweener.PlayForward();
		manaScaleTweener.PlayForward();

		// Pulses once: plays forward until the scale reaches its target, then plays back.
		while (manaScaleTweener.value.y < manaScaleTweener.to.y)
		{
			yield return null;
		}

		manaColorTweener.PlayReverse();
		manaScaleTweener.PlayReverse();
	}

	private IEnumerator GainManaPumpRoutine()
	{
		manaIconScaleTweener.PlayForward();

		while (manaIconScaleTweener.value.y < manaIconScaleTweener.to.y)
		{
			yield return null;
		}

		manaIconScaleTweener.PlayReverse();
	}

	public void HideCombatMenu()
	{
		combatMenuToggle.value = false;
		combatButtonPanelTweener.PlayReverse();
	}
 
	public void Cast ( SpawnType type, int id )
    {
        if ( onCombatCast != null )
            onCombatCast ( type, id );
    }

	public void StartCombat()
	{
		combatButtonPanelTweener.PlayReverse ();
		combatEndButtonTweener.PlayForward ();
		ShowAttackButtons();
		if ( onAttackConfirm != null ) onAttackConfirm();
		// The countdown runs only after the combat tutorial. Before that the top panel is hidden.
		if(Player.combatTutorialComplete)
			StartCoroutine("CombatTimeUpdateCoroutine");
		else
		{
			combatTopPannelGO.SetActive(false);
		}
	}

	private IEnumerator CombatTimeUpdateCoroutine()
	{
		combatTopPannelGO.SetActive(true);
		timerScaleTweener.PlayForward();
		timerColorTweener.PlayForward();

		// The warning tweens are set back to their start state before the countdown shows.
		timerScaleTweener.ResetToBeginning();
		timerColorTweener.ResetToBeginning();

		timerScaleTweener.PlayReverse();
		timerColorTweener.PlayReverse();

		NGUITools.SetActive(timerLabel.cachedGameObject, true);

		// Runs until ShowCombatFinalMenu stops it by name; the label updates every frame.
		while (true)
		{
			float timeLeft = Mathf.Max((float)BattleSManager.combatTimeLeft, 0f);

			// From 15 seconds down, the warning tweens are played forward on every frame.
			if (timeLeft <= 15f)
			{
				timerScaleTweener.PlayForward();
				timerColorTweener.PlayForward();
			}

			timerLabel.text = BuildCombatTimeLeftLabel(timeLeft);

			yield return null;
		}
	}

	public void InterruptCombat()
	{
		combatEndButtonTweener.PlayReverse();

        // The end button hides in every case, but the battle ends only after the combat tutorial.
        if (!Player.combatTutorialComplete) return;

		(Static.instance.sManager as BattleSManager).BattleFinal(false);
		ShowCombatFinalMenu(false);
	}

	public void CancelCombat()
	{
        // Leaving the battle is blocked during the combat tutorial; otherwise a scene load is
        // requested with win false.
        if ( !Player.combatTutorialComplete ) return;

		SceneParam param = new SceneParam {win = false};
		Static.instance.LoadScene(param);
	}

	public void ShowExploreMenu ()
	{
		exploreMenuToggle.value = true;
		HideCombatMenu();
		HideCombatFinalMenu();

		ShowResourceBars();
	}

	public void HideExploreMenu()
	{
		exploreMenuToggle.value = false;
	}

	public void OnGoHomeButton()
	{
		// Acts only when the scene manager is an ExploreSManager.
		if ((Static.instance.sManager as ExploreSManager) != null)
			(Static.instance.sManager as ExploreSManager).goHome();
	}

	private void OnGoHomeButtonConfirm()
	{
		if ((Static.instance.sManager as ExploreSManager) != null)
			(Static.instance.sManager as ExploreSManager).goHome();
	}

	void Quit()
	{
		PopupGUI.instance.ShowReturnToTownConfirm(QuitConfirm);
	}
	
	void QuitConfirm()
	{
		print("QuitConfirm()");
		Application.Quit();
	}

	void Update()
	{
		// Skips all checks on frames without a key press; Escape asks before quitting.
		if (!Input.anyKeyDown) return;

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Quit();
		}
	}

	public void ShowDialogMenu()
	{
		NGUITools.SetActive(dialogMenu, true);
		dialogMainTweener.PlayForward();
		// Opening a dialog pauses an active combat.
		PauseCombatMenu ();
	}

	public void HideDialogMenu()
	{
		// The combat resumes right away, not after the fade routine ends.
		dialogMainTweener.value = 0f;
		StartCoroutine(HideDialogRoutine());
		ResumeCombatMenu ();
	}

	void HideDialogMenuInstant()
	{
		dialogFadeTweener.PlayReverse();
		NGUITools.SetActive(dialogMenu, false);
		// Clearing the portraits makes the next swap routine see a changed sprite and load it
		// again.
		leftCharacterSprite.sprite2D = null;
		rightCharacterSprite.sprite2D = null;
	}

	IEnumerator HideDialogRoutine()
	{
		dialogFadeTweener.PlayReverse();
		SetCharacters(null, null, DialogTail.none);

		dialogMainTweener.PlayReverse();
		// Polls on fixed updates until the main tween is near zero, then resets both tails and
		// hides at once.
		while (dialogMainTweener.value > 0.01f)
		{
			yield return new WaitForFixedUpdate();
		}

		dialogLeftTweener.value = 0f;
		dialogRightTweener.value = 0f;

		HideDialogMenuInstant();
	}

	public void SetDialogMenu(Sprite leftCharacter,
	                          Sprite rightCharacter,
	                          string nameKey,
	                          string speechKey,
	                          DialogTail tail,
	                          object[] speechData = null,
	                          DialogEventHandler progressFunc = null,
	                          bool fade = true)
	{
		// Keys and format data are stored so RefreshDialogLabels can rebuild the text later.
		this.nameKey = nameKey;
		this.speechKey = speechKey;
		this.speechData = speechData;

		SetCharacters(leftCharacter, rightCharacter, tail);
		
		// fade true plays the background fade in; false plays it out.
		if (fade)
			dialogFadeTweener.PlayForward();
		else
			dialogFadeTweener.PlayReverse();
		
		// The handler replaces any previous one. The continue label and the tap collider are
		// active only when a handler exists, so taps do nothing without one.
		onDialogProgress = progressFunc;

		dialogContinueLabel.SetActive(onDialogProgress != null);
		dialogCollider.enabled = (onDialogProgress != null);
		GUIManager.instance.RefreshDialogLabels();

		// Restarts the typewriter so each new line types from the start.
		dialogTypewriter.ResetToBeginning();
	}

	public void SetDialogTapListener(DialogEventHandler progressFunc)
	{
		// null clears every listener; any other value is added to those already set.
		if (progressFunc == null)
			onDialogProgress = null;
		else
			onDialogProgress += progressFunc;
		
		dialogContinueLabel.SetActive(onDialogProgress != null);
		dialogCollider.enabled = (onDialogProgress != null);
	}

	private void SetCharacters(Sprite leftCharacter, Sprite rightCharacter, DialogTail tail)
	{
		this.leftCharacter = leftCharacter;
		this.rightCharacter = rightCharacter;
		this.tail = tail;

		// Both swap routines are restarted by name, so a new call cancels a swap still running.
		StopCoroutine("LeftCharacterSwapRoutine");
		StopCoroutine("RightCharacterSwapRoutine");
		StartCoroutine("LeftCharacterSwapRoutine");
		StartCoroutine("RightCharacterSwapRoutine");

		// The tail picks which side's bubble and background position are used; none hides both
		// bubbles.
		if (tail == DialogTail.none)
		{
			dialogLeftTweener.PlayReverse();
			dialogRightTweener.PlayReverse();
		}
		else if (tail == DialogTail.left)
		{
			dialogBackgroundPositionTween.PlayReverse();
			dialogLeftTweener.PlayForward();
			dialogRightTweener.PlayReverse();
			
		}
		else
		{
			dialogBackgroundPositionTween.PlayForward();
			dialogLeftTweener.PlayReverse();
			dialogRightTweener.PlayForward();
		}
	}

	IEnumerator LeftCharacterSwapRoutine()
	{
		// The tween duration is reset first, since a previous swap may have shortened it.
		leftCharacterColorTween.duration = charactersTweenDuration;

		if (leftCharacter)
		{
			// A different sprite is first shrunk and faded to clear within 0.165 s. The routine
			// waits until alpha is below 0.01 before swapping.
			if (leftCharacterSprite.sprite2D != leftCharacter)
			{
				leftCharacterScaleTween.PlayReverse();
				leftCharacterColorTween.from = leftCharacterSprite.color;
				leftCharacterColorTween.to = tail == DialogTail.left ? whiteClear : greyClear;
				leftCharacterColorTween.duration = 0.165f;
				leftCharacterColorTween.ResetToBeginning();
				leftCharacterColorTween.PlayForward();
				while (leftCharacterSprite.color.a > .01f)
					yield return null;

				leftCharacterColorTween.duration = charactersTweenDuration;

				leftCharacterSprite.sprite2D = leftCharacter;
				// Size comes from the sprite bounds' half extents times 100: extents 1.5 by 2 give
				// 150 by 200.
				leftCharacterSprite.width = (int)(leftCharacter.bounds.extents.x*100f);
				leftCharacterSprite.height = (int)(leftCharacter.bounds.extents.y*100f);
			}
			leftCharacterColorTween.from = leftCharacterSprite.color;
			// The speaking side tweens to white and grows; the other side tweens to grey and
			// shrinks.
			if (tail == DialogTail.left)
			{
				leftCharacterColorTween.to = Color.white;
				leftCharacterColorTween.ResetToBeginning();
				leftCharacterScaleTween.PlayForward();
			}
			else
			{
				leftCharacterColorTween.to = Color.grey;
				leftCharacterColorTween.ResetToBeginning();
				leftCharacterScaleTween.PlayReverse();
			}
			leftCharacterColorTween.PlayForward();
		}
		else
		{
			// With no character, the portrait fades to transparent grey and shrinks.
			leftCharacterColorTween.from = leftCharacterSprite.color;
			leftCharacterColorTween.to = greyClear;
			leftCharacterColorTween.ResetToBeginning();
			leftCharacterColorTween.PlayForward();
			leftCharacterScaleTween.PlayReverse();
		}
	}

	IEnumerator RightCharacterSwapRoutine()
	{
		// Same steps as the left routine, with DialogTail.right marking the speaking side.
		rightCharacterColorTween.duration = charactersTweenDuration;
		if (rightCharacter)
		{
			if (rightCharacter != rightCharacterSprite.sprite2D)
			{
				rightCharacterScaleTween.PlayReverse();
				rightCharacterColorTween.from = rightCharacterSprite.color;
				rightCharacterColorTween.to = tail == DialogTail.right ? whiteClear : greyClear;
				rightCharacterColorTween.duration = 0.165f;
				rightCharacterColorTween.ResetToBeginning();
				rightCharacterColorTween.PlayForward();
				while (rightCharacterSprite.color.a > .01f)
					yield return null;

				rightCharacterColorTween.duration = charactersTweenDuration;

				rightCharacterSprite.sprite2D = rightCharacter;
				rightCharacterSprite.width = (int)(rightCharacter.bounds.extents.x*100f);
				rightCharacterSprite.height = (int)(rightCharacter.bounds.extents.y*100f);
			}
			rightCharacterColorTween.from = rightCharacterSprite.color;
			if (tail == DialogTail.right)
			{
				rightCharacterColorTween.to = Color.white;
				rightCharacterColorTween.ResetToBeginning();
				rightCharacterScaleTween.PlayForward();
			}
			else
			{
				rightCharacterColorTween.to = Color.grey;
				rightCharacterColorTween.ResetToBeginning();
				rightCharacterScaleTween.PlayReverse();
			}
			rightCharacterColorTween.PlayForward();
		}
		else
		{
			rightCharacterColorTween.from = rightCharacterSprite.color;
			rightCharacterColorTween.to = greyClear;
			rightCharacterColorTween.ResetToBeginning();
			rightCharacterColorTween.PlayForward();
			rightCharacterScaleTween.PlayReverse();
		}
	}

	public void DialogClick()
	{
		// Taps count only once the main tween has fully reached 1 and a handler exists.
		if (dialogMainTweener.value < 1f || onDialogProgress == null)
			return;

		onDialogProgress();
	}

    private void RefreshDialogLabels()
    {
        dialogNameLabel.localize.key = nameKey;
        // The speech label's key is set to the string returned by Localization.Get for speechKey.
        dialogSpeechLabel.localize.key = Localization.Get(speechKey);
        dialogNameLabel.Localize();
        dialogSpeechLabel.Localize();
		// The speech data fills format placeholders after localization.
		if(speechData != null)
			dialogSpeechLabel.text = string.Format(dialogSpeechLabel.text, speechData);
    }

	private void InitializePulseTweener()
	{
		// Finish reverses the tween at each end, so the highlight pulses back and forth.
		pulseTweener.onApplyValue = ColorApply;
		pulseTweener.onFinished = Finish;
	}

	private void InitializeGUILocks()
	{
		// Includes inactive children, so windows closed at Start can be locked later.
		BoxCollider2D[] tempColliders = GetComponentsInChildren<BoxCollider2D>(true);
		for (int i = 0; i < tempColliders.Length; i++)
		{
			colliders.Add(tempColliders[i]);
		}

		// Colliders with these three names stay clickable while the GUI is locked.
		persistentColliders.Add(colliders.Find(c => c.name.Equals("FadeCollider")));
		persistentColliders.Add(colliders.Find(c => c.name.Equals("DialogBackground")));
		persistentColliders.Add(colliders.Find(c => c.name.Equals("Popup Fade")));
	}

	private List<BoxCollider2D> colliders = new List<BoxCollider2D>();
	private List<BoxCollider2D> persistentColliders = new List<BoxCollider2D>();
	public void ToggleGUI(bool enabled, UIButton[] exeptions = null)
	{
		StartCoroutine(ToggleGUIRoutine(enabled, exeptions));
	}

	private IEnumerator ToggleGUIRoutine(bool enabled, UIButton[] exeptions)
	{
		// The change applies at the end of the current frame, and guiLocked changes then too.
		yield return new WaitForEndOfFrame();

		guiLocked = !enabled;

		if(exeptions == null)
		{
			exeptions = new UIButton[0];
		}
		List<BoxCollider2D> exeptionsColliders = new List<BoxCollider2D>();
		for(int i=0; i<exeptions.Length; i++)
		{
			exeptionsColliders.Add(exeptions[i].collider2D as BoxCollider2D);
		}
		// Persistent colliders count as exceptions only while locking.
		if(!enabled)
		{
			exeptionsColliders.AddRange(persistentColliders);
		}
		// Locking moves every other collider to the edge layer and keeps exceptions on the GUI
		// layer with dragging off. Unlocking restores the others, but moves any listed exceptions
		// to the edge layer.
		for(int i=0; i<colliders.Count; i++)
		{
			if(enabled)
			{
				if(exeptionsColliders.Contains(colliders[i]))
				{
					ToggleExeptedSingleGUI(colliders[i].gameObject, false);
				}
				else
				{
					ToggleSingleGUI(colliders[i].gameObject, true);
				}
			}
			else
			{
				if(exeptionsColliders.Contains(colliders[i]))
				{
					ToggleExeptedSingleGUI(colliders[i].gameObject, true);
				}
				else
				{
					ToggleSingleGUI(colliders[i].gameObject, false);
				}
			}
		}
	}
	
	private void ToggleSingleGUI(GameObject go, bool enabled)
	{
		// Swapping the layer turns the collider's clicks on or off; drag scrolling follows the
		// same flag.
		go.layer = enabled ? LayersManager.guiLayer : LayersManager.edgeLayer;
		UIDragScrollView dragScroll = go.GetComponent<UIDragScrollView>();
		if(dragScroll)
			dragScroll.enabled = enabled;
	}

	private void ToggleExeptedSingleGUI(GameObject go, bool enabled)
	{
		go.layer = enabled ? LayersManager.guiLayer : LayersManager.edgeLayer;
		UIDragScrollView dragScroll = go.GetComponent<UIDragScrollView>();
		if(dragScroll)
			dragScroll.enabled = false; // no don't enable dragging for special colliders
	}

	public static void BuildingToggleHighlight(ID id = ID.None, DialogEventHandler call = null)
	{
		// The previous highlight, pointer and clickable object are cleared first, so ID.None only
		// clears.
		TurnOffLastHighlight();
		FloatingGUI.instance.HidePointer();
		Static.instance.MainCamera.clickableObject = null;
		CityBuilding building = null;

		if (id == ID.None)
			return;

		// Scaffold targets the pending construction; other IDs use the first saved building with
		// that ID.
		if (id == ID.Scaffold)
		{
			if (currentConstruction == null)
				return;
			building = currentConstruction;
		}
		else
		{
			PBuilding pBuilding = PItem.GetAll<PBuilding>().Find(x => x.data.getID() == (int)id);
			if (pBuilding == null)
			{
				Debug.Log(id);
				return;
			}
			building = pBuilding.unit as CityBuilding;
		}

		if (building != null)
		{
			// tutorialProgress is set even when call is null.
			building.tutorialProgress = call;
			// Pointer and camera focus are given when a callback exists or for Scaffold. The pulse
			// starts only if it is not already running.
			if (call != null || id == ID.Scaffold)
			{
				FloatingGUI.instance.ShowPointer(building);
				Static.instance.MainCamera.clickableObject = building.gameObject;
				Static.instance.MainCamera.target = building.transform;
				if (!instance.pulseTweener.done)
					return;
				instance.pulseTweener.PlayForward();
			}
		}
	}

	private void InitializeCallback()
	{
		// NGUI's EventDelegate binds by method name, so CallbackWrap must keep this name and stay
		// public.
		callbackDelegate = new EventDelegate(this, "CallbackWrap");
	}

	/// <summary>
	/// The tutorial callback runs once (a later press of a button that keeps the wrapper does
	/// nothing); then the whole GUI is unlocked again.
	/// </summary>
	public void CallbackWrap()
	{
		if (call != null)
		{
			DialogEventHandler once = call;
			call = null;
			once();
		}
		ToggleGUI(true, null);
	}

	private static void SubscribeToBuildingSelection(CityBuilding cb, DialogEventHandler call)
	{
		// Stores the pending call and routes the building's onSelect through CallbackWrap.
		GUIManager.call = call;
		cb.onSelect = instance.CallbackWrap;
	}

	private static void SubscribeToButton(UIButton button, DialogEventHandler call)
	{
		GUIManager.call = call;
		// A null call only clears the pending call; the GUI is not locked.
		if (call == null)
		{
			return;
		}

		if (currentTargetButton != null)
		{
			// This removes the wrapper from the previously targeted button before adding it to the
			// new one, so only the current target carries it, and never twice.
			if (currentTargetButton.onClick != null && currentTargetButton.onClick.Contains(callbackDelegate))
				currentTargetButton.onClick.Remove(callbackDelegate);
		}

		// Locks all GUI colliders except this button's, then adds the wrapper to its click list.
		instance.ToggleGUI(false, new UIButton []{button});
		button.onClick.Add(callbackDelegate);
		currentTargetButton = button;
	}

	public static void ButtonToggleHighlight(TutorialButton tutorialButton, DialogEventHandler call = null)
	{
		TurnOffLastHighlight();

		// lock all the GUI with exception of target button
		int pointDirection = 0;	// 0 - from the down, 1 - from the right, -1 - from the left
		// The default pointer offset sits above the target; each case below adjusts it.
		Vector2 offset = new Vector2(0f, 0.35f);

		// The call is stored before the switch, so a later CallbackWrap finds it even when a case
		// returns early.
		GUIManager.call = call;



		switch (tutorialButton)
		{
			case TutorialButton.Hero:
				pointDirection = 1;
				offset.x = -0.15f;
				offset.y = 0.54f;
				CombatIcon hero = instance.heroIcons.list[0] as CombatIcon;
				sprites = new UI2DSprite [] { hero.iconSprite, hero.backSprite, hero.highlightSprite };
				// A hero or barrack button already used clears the call and returns before any
				// highlight or lock. Its sprites are stored anyway, so the next
				// TurnOffLastHighlight restores them.
				if(hero.done) 
				{
					GUIManager.call = null;
					return;
				}
				SubscribeToButton(hero.iconSprite.GetComponent<UIButton>(), call);
				break;

			case TutorialButton.Barrack:
				pointDirection = 1;
				offset.x = -0.15f;
				offset.y = 0.54f;
				CombatIcon barrack = instance.combatIcons.list[0] as CombatIcon;
				sprites = new UI2DSprite [] { barrack.iconSprite, barrack.backSprite, barrack.highlightSprite };
				if(barrack.done) 
				{
					GUIManager.call = null;
					return;
				}
				SubscribeToButton(barrack.iconSprite.GetComponent<UIButton>(), call);
				break;

			case TutorialButton.Shop:
				offset.y = 0.3f;
				sprites = new UI2DSprite [] { instance.spriteRefs[0], instance.spriteRefs[1] };
				SubscribeToButton(instance.spriteRefs[0].GetComponent<UIButton>(), call);
				break;

			case TutorialButton.GoldMine:
				offset.y = 0.29f;

				// Selects the Economy filter and refreshes the shop, so card 4 is the gold mine
				// card; the HeroAltar case uses card 2 of the list currently shown.
				BuildingCategory.activeFilter = Category.Economy;
				instance.RefreshShopLabels();
				BuildingCard gMineCard = instance.buildingCards.list[4] as BuildingCard;
				sprites = new UI2DSprite [] { gMineCard.icon, gMineCard.islandSprite, gMineCard.backgroundSprite };
				SubscribeToButton(gMineCard.backgroundSprite.GetComponent<UIButton>(), call);
				break;

			case TutorialButton.HeroAltar:
				offset.y = 0.29f;
				
				BuildingCard heroCampCard = instance.buildingCards.list[2] as BuildingCard;
				sprites = new UI2DSprite [] { heroCampCard.icon, heroCampCard.islandSprite, heroCampCard.backgroundSprite };
				SubscribeToButton(heroCampCard.backgroundSprite.GetComponent<UIButton>(), call);
				break;

			case TutorialButton.Unit:
				offset.y = 0.3f;
				
				UnitIcon unitIcon = GUIBarrackWindow.instance.aUnitIcons.list[0] as UnitIcon;
				sprites = new UI2DSprite [] { unitIcon.backgroundSprite, unitIcon.portraitSprite };
				// The unit callback also removes the highlight and closes the scroll menu when the
				// button is pressed.
				call += GUIManager.TurnOffLastHighlight;
				call += GUIManager.scrollMenu.CloseButton;
				SubscribeToButton(unitIcon.portraitSprite.GetComponent<UIButton>(), call);
				break;

			case TutorialButton.BuildingSelectFinish:
				offset.y = 0.29f;
				sprites = new UI2DSprite [] { instance.spriteRefs[6], instance.spriteRefs[7] };
				SubscribeToButton(instance.spriteRefs[6].GetComponent<UIButton>(), call);
				break;

			case TutorialButton.BuildingSelectInteract:
				offset.y = 0.29f;
				sprites = new UI2DSprite [] { instance.spriteRefs[2], instance.spriteRefs[3] };
				SubscribeToButton(instance.spriteRefs[2].GetComponent<UIButton>(), call);
				break;

			case TutorialButton.BarrackFinish:
				sprites = new UI2DSprite [] { instance.spriteRefs[4] };
				SubscribeToButton(instance.spriteRefs[4].GetComponent<UIButton>(), call);
				break;

			case TutorialButton.GemButton:
				sprites = new UI2DSprite [] { instance.spriteRefs[8] };
				SubscribeToButton(instance.spriteRefs[8].GetComponent<UIButton>(), call);
				pointDirection = 1;
				offset.x = 0.15f;
				offset.y = 0.42f;
				break;

			case TutorialButton.ConstructionConfirm:
				sprites = new UI2DSprite [] { FloatingGUI.instance.constructionMenuInstance.yButton };
				SubscribeToButton(FloatingGUI.instance.constructionMenuInstance.yButton.GetComponent<UIButton>(), call);
				offset.y = 0.22f;
				break;
		}

		// The pointer anchors to the first highlighted sprite and turns by pointDirection.
		if (call != null && sprites != null && sprites.Length > 0) // pointer instance
		{
			FloatingGUI.instance.ShowPointer(sprites[0].transform, offset.y, offset.x);
			switch (pointDirection)
			{
				case 0:
					FloatingGUI.instance.pointerInstance.TurnDown();
					break;
				case -1:
					FloatingGUI.instance.pointerInstance.TurnLeft();
					break;
				case 1:
					FloatingGUI.instance.pointerInstance.TurnRight();
					break;
			}
		}

		// Play, reset and play again restart the pulse from its start value.
		if (call != null)
		{
			instance.pulseTweener.PlayForward();
			instance.pulseTweener.ResetToBeginning();
			instance.pulseTweener.PlayForward();
		}
		// With a callback, the targets get the pulse tint and the overlay material; without one
		// they are restored to white.
		for (int i = 0; i < sprites.Length; i++)
		{
			ToggleSpriteState(sprites[i], call == null, instance.highlightColorPulse);
		}
		// With a callback the pointer sprite gets the overlay too; otherwise the pointer is
		// hidden.
		if (call != null)
		{
			// pointer instance should not appear as active
			ToggleSpriteState(FloatingGUI.instance.pointerInstance.sprite, false, instance.highlightColorPulse);
		}
		else
		{
			// hide pointer
			FloatingGUI.instance.HidePointer();
		}
	}

	public static void TurnOffLastHighlight()
	{
		// Does nothing when there is no highlight, so it is safe to call before every new one.
		if (sprites == null || sprites.Length == 0)
		{
			return;
		}

		instance.pulseTweener.ResetToBeginning();

		for (int i = 0; i < sprites.Length; i++)
		{
			ToggleSpriteState(sprites[i], true, Color.white);
		}
		// sprites is reset to null so ColorApply stops tinting the old targets.
		sprites = null;

		FloatingGUI.instance.HidePointer();
		ToggleSpriteState(FloatingGUI.instance.pointerInstance.sprite, true, Color.white);
	}

	private void ColorApply(float value)
	{
		// Blends from the pulse colour at 0 to the highlight colour at 1, and applies it to the
		// targets and the pointer.
		Color color = Color.Lerp(highlightColorPulse, highlightColor, value);
		int length = sprites != null ? sprites.Length : 0;
		for (int i = 0; i < length; i++)
		{
			sprites[i].color = color;
		}
		FloatingGUI.instance.pointerInstance.sprite.color = color;
	}

	private void Finish(bool direction)
	{
		// true marks the forward end, so the tween plays back; false sends it forward again.
		if (direction)
		{
			pulseTweener.PlayReverse();
		}
		else
		{
			pulseTweener.PlayForward();
		}
	}

	#region Assets

	/// <summary>
	/// Selects the target widget in ButtonToggleHighlight; Tap has no case there.
	/// </summary>
	public enum TutorialButton
	{
		Hero,
		Barrack,
		Shop,
		GoldMine,
		HeroAltar,
		BuildingSelectFinish,
		BuildingSelectInteract,
		Unit,
		BarrackFinish,
		GemButton,
		ConstructionConfirm,
		Tap
	}

	#endregion

	#region Delegates & Callbacks

	/// <summary>
	/// Raised by Cast with the spawn type and the ID chosen on a combat button.
	/// </summary>
	public delegate void CombatCastEventHandler ( SpawnType type, int id );

	public delegate void EventHandler();
	public delegate void DialogEventHandler();
	/// <summary>
	/// Pending tutorial callback, run once by CallbackWrap.
	/// </summary>
	private static DialogEventHandler call;
	/// <summary>
	/// Created in Start and shared by every subscribed button.
	/// </summary>
	private static EventDelegate callbackDelegate;
	/// <summary>
	/// Button that currently holds the wrapper, so SubscribeToButton can remove it before moving
	/// it.
	/// </summary>
	private static UIButton currentTargetButton;

	#endregion
}
