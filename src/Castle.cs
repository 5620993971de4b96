using UnityEngine;

/// <summary>
/// Represents a castle, which rules current location, condition to destroy objective 
/// </summary>
public class Castle : CityBuilding
{
	// Use this for initialization
	void Start()
	{

	}
}
