/*
 * Removes itself from its GameObject as soon as it wakes.
 */
using UnityEngine;

public class MapSaver : MonoBehaviour {

	public GameObject nodePrefab;

	private void Awake()
	{
		Destroy(this);
	}
}
