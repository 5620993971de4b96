/*
 * Mine building. Once construction finishes or a profile loads, it caches its profile and resource
 * type and adds itself to the static mineList. It leaves the list when destroyed. A new profile
 * takes its resource type from the data.
 */
using System.Collections.Generic;

public class Mine : CityBuilding
{
	public static readonly List<Mine> mineList = new List<Mine>();

	[UnityEngine.HideInInspector]
	public ResourceType type;

	[UnityEngine.HideInInspector]
	public PMine pMine;
	
	public MineData data
	{
		get { return _data as MineData; }
	}
	
	public PMine pData
	{
		get { return _pData as PMine; }
	}
	
	protected override void createProfile()
	{
		_pData = new PMine();
		
		pData.type = data.resorceType;
	}
	
	/// <summary>
	/// Caches the profile and the data's resource type in public fields, then registers the mine.
	/// </summary>
	public void SetMine()
	{
		pMine = pData;
		type = data.resorceType;

		mineList.Add(this);
	}
	
	public override void OnConstructionFinished()
	{
		base.OnConstructionFinished();
		
		SetMine();
	}
	
	protected override void OnLoaded()
	{
		base.OnLoaded();

		SetMine();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		mineList.Remove(this);
	}
}
