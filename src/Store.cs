/*
 * Storage building whose "good" child sprite shows how full the player's resource is. It registers
 * in storeList after construction or load and refreshes that sprite on Start, after construction
 * and after load.
 */
using System.Collections.Generic;
using UnityEngine;

public class Store : CityBuilding
{
	#region Constants
	public static readonly List<Store> storeList = new List<Store>();
	#endregion

	#region Variables
	public ResourceType type;

	[UnityEngine.HideInInspector]
	public PStore pStore;

	public int goodAmount;

	UnitComponent uc;
	SpriteRenderer _goodSprite;
	#endregion
	
	#region Properties
	public StorageData data
	{
		get { return _data as StorageData; }
	}
	
	public PStore pData
	{
		get { return _pData as PStore; }
	}
	
	protected override void createProfile()
	{
		_pData = new PStore();
		
		pData.type = data.resorceType;
	}

	/// <summary>
	/// Looked up lazily by the child name "good" and cached. If the child is missing, it stays null
	/// and the lookup repeats on the next access.
	/// </summary>
	SpriteRenderer goodSprite
	{
		get
		{
			if (!_goodSprite)
			{
				var good = transform.Search("good");
                if (good)
                    _goodSprite = good.GetComponent<SpriteRenderer>();
			}
			
			return _goodSprite;
		}
	}
	#endregion

	#region Common

	protected override void Awake() 
	{
		base.Awake();
        uc = GetComponent<UnitComponent>();
	}

	protected override void Start() {
        base.Start();
		
		RefreshGoodAmount();
    }

	
	public void RefreshGoodAmount() 
	{
		if (!goodSprite)
			return;
		
		// A store that hasn't been set up yet, or has level -1, shows as empty.
		if (pStore == null || pStore.level == -1) 
		{
			goodAmount = 0;
		} 
		else 
		{
			// Zero resources gives 0. Otherwise the fill ratio is lerped from 1 to 3 and
			// truncated: under half gives 1, half up to just below the limit gives 2, and at or
			// above the limit gives 3. Example: 600 of 1000 gives 2.2, which becomes 2.
			goodAmount = PPlayer.resources[type] == 0 ? 
				0 : (int)Mathf.Lerp(1, 3, (float)PPlayer.resources[type] / Production.resourceLimits[type]);
		}
		
		// The clamp keeps the index inside the UnitComponent's sprite array.
		goodSprite.sprite = uc.sprites[Mathf.Clamp(goodAmount, 0, uc.sprites.Length - 1)];
	}
	#endregion
	
	#region Events
	public void SetStore()
	{
		pStore = pData;
		type = data.resorceType;
		
		// The Contains check makes repeated calls register the store only once.
		if (!storeList.Contains(this))
			storeList.Add(this);
	}
	
	public override void OnConstructionFinished()
	{
		base.OnConstructionFinished();
		
		SetStore();
		RefreshGoodAmount();
	}
	
	protected override void OnLoaded()
	{
		base.OnLoaded();
		
		SetStore();
		
		RefreshGoodAmount();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		if (storeList.Contains(this))
			storeList.Remove(this);
	}
	#endregion
}
