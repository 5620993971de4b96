/*
 * Stores a UnitType value on a game object; Start does nothing.
 */
using UnityEngine;

public class AttachScripts : MonoBehaviour 
{
	public UnitType type;
	
	void Start() 
	{
	    
	}
}
