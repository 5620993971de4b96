/*
 * City building whose only addition is a PLab profile created in createProfile.
 */
using UnityEngine;

public class Lab : CityBuilding
{
	public PLab pData
	{
		get { return _pData as PLab; }
	}
	
	protected override void createProfile()
	{
		_pData = new PLab();
	}
}
