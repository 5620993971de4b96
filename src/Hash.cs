/*
 * Holds shared names for pools, prefabs and audio categories, plus fixed rotations and direction
 * vectors that other code reads through the class.
 */
using UnityEngine;

public class Hash
{
	public const string projectilesPool = "Projectiles";
	public const string particlesPool = "Particles";
	public const string combatPool = "Combat";
	
	public const string gravePrefab = "Grave";
	public const string ghostPrefab = "Ghost";
	public const string graveDustPrefab = "Grave Dust";
	public const string smokePrefab = "Smoke";
	
	/// <summary>
	/// Four ruin prefab names, kept as a static array rather than a constant.
	/// </summary>
	public static string[] ruinsPrefabs = new string[] { "Ruins 1", "Ruins 2", "Ruins 3", "Ruins 4" };
	
	public const string bigBuidlingExplosionPrefab = "Big Building Explosion";
	public const string smallBuidlingExplosionPrefab = "Small Building Explosion";
	
	public static Quaternion isometricRotation = new Quaternion(-.2f, .8f, -.4f, -0.3f);
	/// <summary>
	/// With x at -.7 and w at .7, this is about a -90 degree turn around the X axis.
	/// </summary>
	public static Quaternion coneUpRotation = new Quaternion(-.7f, 0f, 0f, .7f);
	
	public static Vector3 isometricUpward = new Vector3(-.6f, .6f, -.6f);
	public static Vector3 isometricSide = new Vector3(-.6f, 0f, .6f);
	
	//Audio categories
	public const string sfxCategory = "SFX";
	public const string musicCategory = "Music";
}
