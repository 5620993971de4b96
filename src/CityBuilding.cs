/*
 * City-side building. It registers in a static list on Awake, swaps its visuals when its level
 * changes, and saves and restores its parent's position through its profile. While construction or
 * an upgrade runs, it shows scaffolding and worker units. A tap fires a one-shot tutorial
 * callback, then selects the building and moves the camera to it. Selection flashes the sprite
 * brightness through coroutines and fires one-shot onSelect and onDeselect callbacks. Subclasses
 * supply their profile type in createProfile and extend OnLoaded and OnConstructionFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class CityBuilding : UniqueUnit
{
	#region Constants
	/// <summary>
	/// Added to in Awake and removed from in OnDestroy.
	/// </summary>
	public static readonly List<CityBuilding> buildingList = new List<CityBuilding>();
	#endregion

    #region Variables
    [HideInInspector]
	public static bool locked = false;

	[HideInInspector]
	public int index;

     private SpriteRenderer[] spriteRenderers;

	private Scaffold scaffold;

	/// <summary>
	/// Worker units spawned by ShowBuilders. HideBuilders destroys them and empties the list.
	/// </summary>
	protected readonly List<Unit> builders = new List<Unit>();
	#endregion

	#region Events
	public delegate void EventHandler();

	public GUIManager.DialogEventHandler tutorialProgress;

	public EventHandler onSelect;
	public EventHandler onDeselect;
	#endregion
	
	#region Properties
	public CityBuildingData data
	{
		get { return _data as CityBuildingData; }
	}
	
	public PBuilding pData
	{
		get { return _pData as PBuilding; }
	}
	
	/// <summary>
	/// The level is idx + 1, so an idx of -1 means level 0.
	/// </summary>
	public override int level
	{
		get
		{
			return idx + 1;	
		}
		
		set
		{
			// The value is clamped to 0..max, and setting the current level does nothing. Example:
			// setting 5 with a max of 3 gives level 3, idx 2, and visual[2]. Level 0 copies
			// visual[0] but disables every sprite. Start then runs again over the copied objects,
			// and the profile level is synced.
			value = Mathf.Clamp(value, 0, data.getMaxLevel());
			
			if (value == level)
				return;
			
			idx = value - 1;
			
			GameObject src;
			
			if (idx >= 0) 
				src = data.visual[idx];
			else
				src = data.visual[0];
			
			Utils.copyObjects(gameObject, src);
			
			foreach (var sprite in GetComponentsInChildren<SpriteRenderer>()) 
				sprite.enabled = idx >= 0;
			
			Start();
			
			if (pData != null)
				pData.level = level;
		}
	}
	#endregion
	
	#region Overrided
	protected override void createProfile()
	{
		_pData = new PBuilding();
	}

    protected virtual void ActivateBuilding()
    {
        GUIManager.instance.SelectBuilding(this, true);

        // A Mine passes GUIManager.MineCollect as the camera's callback. Both branches aim 4 ×
        // zoom below the collider center.
        if(this as Mine) 
            Static.instance.MainCamera.Show(centerPosition - (Vector3.up * 4f * GameCamera.zoom), GUIManager.instance.MineCollect);
        else
            Static.instance.MainCamera.Show(centerPosition - (Vector3.up * 4f * GameCamera.zoom), null);
    }
	#endregion
	#region Speacial

	public Vector3 centerPosition
	{
		// Falls back to Vector3.zero when there is no collider.
		get { return collider ? collider.bounds.center : Vector3.zero; }
	}
	
	public Vector3 offsetToCenter
	{
		get { return centerPosition - transform.position; }
	}

	#endregion
	
	#region Unity Lifecircle
	protected override void Awake()
	{
		base.Awake();
		
		buildingList.Add(this);
		
		Init();
	}
	
    protected virtual void Init()
	{
		spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
	}
	
	protected virtual void OnDestroy()
	{
		buildingList.Remove(this);
	}
	
	public override void saveProfile()
	{
		base.saveProfile();
		
		// The position is stored from the parent transform, and loadProfile writes it back to the
		// parent.
		pData.pos = transform.parent.position;
	}
	
	public override void loadProfile()
	{
		base.loadProfile();

		transform.parent.position = pData.pos;
		
		// Runs after base.loadProfile, so pData is filled before OnLoaded checks the construction
		// state.
		OnLoaded();
	}

	void OnTap()
	{
		if (!locked)
		{
			// One-shot, like onSelect: a later tap must not play the tutorial step again.
			GUIManager.DialogEventHandler progress = tutorialProgress;
			tutorialProgress = null;
			if (progress != null)
				progress();
	
			ActivateBuilding();
		}
	}

	#endregion

	#region Construction

    /// <summary>
    /// The construction and upgrade hooks pair Show and Hide calls, so the scaffold and workers
    /// exist only while work runs. Init recaches the child sprite renderers after the scaffold
    /// changes.
    /// </summary>
    public virtual void OnConstructionStarted()
    {
        ShowScaffold();
		
        Init();
        ShowBuilders();
    }

    public virtual void OnConstructionFinished()
    {
        HideScaffold();
		
        Init();
        HideBuilders();
    }

    public virtual void OnUpgradeStarted()
    {
        ShowScaffold();
		
        Init();
        ShowBuilders();
    }
	
    public virtual void OnUpgradeFinished()
    {
        HideScaffold(); 
		HideBuilders();
		
        Init();
    }
	
    public virtual void OnUpgradeCanceled()
    {
        HideScaffold(); 
		HideBuilders();
		
        Init();
    }
	
	protected virtual void OnLoaded()
	{
		// Rebuilds the scaffold and workers for a building that was saved mid-construction.
		if (Production.BuildingInConstruction(pData))
		{
			ShowScaffold();
			ShowBuilders();
		}
		
		Init();
	}

	protected void ShowScaffold()
	{
		// Each call instantiates a new scaffold as a child. The main sprite is included only below
		// level 1.
		var prefabData = Data.GetByID((int)ID.Scaffold) as PrefabData;
		var go = Instantiate(prefabData.prefab) as GameObject;
		
		scaffold = go.GetComponent<Scaffold>();
		scaffold.size = data.data.size;
		scaffold.withMainSprite = level < 1;
		scaffold.transform.position = transform.position;
		scaffold.transform.parent = transform;
		
		scaffold.Generate();
	}
	
	protected void HideScaffold()
	{
		if (scaffold == null || scaffold.gameObject == null)
			return;
		
		// DestroyImmediate removes the scaffold at once, so the Init that follows no longer caches
		// its renderers.
		DestroyImmediate(scaffold.gameObject);
	}
	
	protected void ShowBuilders()
	{
		// Spawns one worker per unit of size, so size 3 gives three workers, each placed under the
		// building's parent.
		for (int i = 0; i < data.data.size; i++)
		{
			var unit = Static.instance.uManager.spawn((int)ID.Worker, 0, false, true);
			var uc = unit.GetComponent<UnitComponent>();

			if (uc != null)
				uc.ToggleRendererToDefault();
			
			builders.Add(unit);

			unit.transform.parent = transform.parent;

			(unit as CityMover)
				.Build(this, true, 7.5f, 45f);
		}
	}
	
	protected void HideBuilders()
	{
		foreach (var unit in builders)
			Destroy(unit.gameObject);

		builders.Clear();
	}
	
	public virtual Vector3 GetRandomOutterPoint()
	{
		Vector3 center = transform.parent.collider.bounds.center - transform.parent.position;
		// The radius is 5% to 7.5% of the size, applied to x and z before RotateY.
		float radius = UnityEngine.Random.Range(data.data.size * 0.05f, data.data.size * 0.075f);
		Vector3 addition = new Vector3(radius, 0, radius);
		addition = addition.RotateY(UnityEngine.Random.Range(0, 360));

		return center + addition;
	}

    public virtual Vector3 GetRandomLocalPoint()
	{
		Vector3 center = transform.parent.collider.bounds.center - transform.parent.position;
		float radius = UnityEngine.Random.Range(1, 1.65f);
		Vector3 addition = new Vector3(radius, 0, radius);
		addition = addition.RotateY(UnityEngine.Random.Range(0, 360));

		return center + addition;
	}

	#endregion
	
	#region Selection

	/// <summary>
	/// The coroutine is started by name so Deselect can stop it by name. onSelect fires once and is
	/// then cleared.
	/// </summary>
	public void Select()
	{
		StartCoroutine("FlashHighlight");
		
		if (animation)
			animation.Play("Selection");
		
		if (onSelect != null)
		{
			onSelect();
			onSelect = null;
		}
	}
	
	public void Deselect()
	{
		StopCoroutine("FlashHighlight");

		SmoothRestoreColor();

		if (onDeselect != null)
		{
			onDeselect();
			onDeselect = null;
		}
	}

	public void Pump()
	{
		if (animation)
			animation.Blend("Selection");
	}
	
	public void Interrupt()
	{
		StopAllCoroutines();
	}
	
	void OnDisable()
	{
		InstantRestoreColor();
	}

	/// <summary>
	/// Only the first renderer is reset to white.
	/// </summary>
	void InstantRestoreColor()
	{
		if (spriteRenderers == null || spriteRenderers.Length == 0 || !spriteRenderers[0])
			return;
		
		spriteRenderers[0].color = Color.white;
	}
	
	void SmoothRestoreColor()
	{
		if (gameObject.activeInHierarchy)
		{
			StopAllCoroutines();
			StartCoroutine(LerpToBrightness(1));
		}
	}

	/// <summary>
	/// The starting direction comes from the current red channel. Above 0.25 (half of grey's 0.5),
	/// it brightens to 1 first. It then alternates between 0.5 and 1 until the coroutine is
	/// stopped.
	/// </summary>
	IEnumerator FlashHighlight()
	{
		if (spriteRenderers == null || spriteRenderers.Length == 0 || !spriteRenderers[0])
			yield break;

		bool flashDirection = spriteRenderers[0].color.r > Color.grey.r * 0.5f;

		while (true)
		{
			if (!flashDirection)
			{
				yield return StartCoroutine(LerpToBrightness(0.5f));
				flashDirection = true;
			}

			if (flashDirection)
			{
				yield return StartCoroutine(LerpToBrightness(1));
				flashDirection = false;
			}

			yield return null;
		}
	}
	
	/// <summary>
	/// Brightness is read from the first renderer's red channel and moved by Time.deltaTime each
	/// frame, about 1 per second. Clamping lands it exactly on the target so the loop ends; going
	/// from 1 to 0.5 takes about half a second. Every renderer gets the black-to-white lerp at that
	/// weight.
	/// </summary>
	IEnumerator LerpToBrightness(float targetWeight)
	{
		if (spriteRenderers == null || spriteRenderers[0] == null)
			yield break;
		
		float currentWeight = spriteRenderers[0].color.r;

		while (currentWeight != targetWeight)
		{
			currentWeight = targetWeight > currentWeight ? 
								UnityEngine.Mathf.Clamp(currentWeight + Time.deltaTime, 0, targetWeight) : 
								UnityEngine.Mathf.Clamp(currentWeight - Time.deltaTime, targetWeight, 1);

			GameCamera.ChangeColor(spriteRenderers, Color.Lerp(Color.black, Color.white, currentWeight));

			yield return null;
		}
	}
	#endregion
}
