using UnityEngine;
using System.Collections.Generic;

public class Clouds : MonoBehaviour
{
	public int cloudCount = 40;
	private List<SpriteRenderer> renderers = new List<SpriteRenderer>();
	private List<Vector3> startPos = new List<Vector3>();
	private Vector3 horizontalShift = new Vector3(18, 0, 0); //size of area, so it can be duplicated in single direction
	private Vector3 vertikalShift = new Vector3(0, 12, 0); //size of area, so it can be duplicated in single direction

	public Sprite[] Sprites;
	private Vector3 prevPos;
	private float hMin, hMax, vMin, vMax;

	void Start()
	{
		// Bounds are half the wrap area each way, so an 18 by 12 area gives x in [-9, 9] and y in
		// [-6, 6].
		hMax = horizontalShift.x * 0.5f;
		hMin = -hMax;
		vMax = vertikalShift.y * 0.5f;
		vMin = -vMax;
		prevPos = transform.position;

		CreateClouds();

		RepositionClouds();
	}

	void CreateClouds()
	{
		for (var i = 0; i < cloudCount; i++)
		{
			var cloud = new GameObject("Cloud");
			cloud.transform.parent = transform;
			
			var renderer = cloud.AddComponent<SpriteRenderer>();
			renderer.sprite = Sprites[Random.Range(0, Sprites.Length)];
			renderers.Add(renderer);
		}
	}

	void Update()
	{
		// Clouds move only on frames where this object moved, by the opposite of that move.
		if (prevPos != transform.position)
		{
			foreach (Transform item in transform)
			{
				// Cloud stay on same place, so they have same X and Y position in world drops.
				// Because of parallax effect, X can drops differs and assome what slowly then object.
				item.position += (prevPos - transform.position) * (item.localScale.x / 2.0f);

				// if dropped out of boundaries, move back in boundaries
				if (item.localPosition.x > hMax)
				{
					// Shifting by the whole area width makes a cloud that leaves one side reappear
					// on the other.
					item.localPosition -= horizontalShift;
				}
				else if (item.localPosition.x < hMin)
				{
					item.localPosition += horizontalShift;
				}
				if (item.localPosition.y > vMax)
				{
					item.localPosition -= vertikalShift;
				}
				else if (item.localPosition.y < vMin)
				{
					item.localPosition += vertikalShift;
				}
				// Every cloud is pinned back to local z -10 after wrapping.
				item.localPosition = new Vector3(item.localPosition.x, item.localPosition.y, -10);
			}

			prevPos = transform.position;
		}
	}

	void OnLevelWasLoaded()
	{
		RepositionClouds();
	}

	void RepositionClouds()
	{
		// xLim 10 is wider than hMax 9, so some clouds start outside the bounds and wrap on the
		// first move.
		float xLim = 10;
		float yLim = 8;

		for (var i = 0; i < renderers.Count; ++i)
		{
			// Integer range, so key is 200 to 499. Scale 300/key gives 1.5 at 200 and about 0.6 at
			// 499. The parallax factor in Update is half the scale.
			float key = Random.Range(200, 500);

			// A larger key means a smaller cloud and a lower sorting order, so small clouds draw
			// behind big ones.
			renderers[i].sortingOrder = -10 * Mathf.RoundToInt(key);

			// Set cloud size
			renderers[i].transform.localScale = new Vector3(300.0f / key, 300.0f / key, 300.0f / key);

			// Set default cloud rotation
			renderers[i].transform.localRotation = Quaternion.identity;

			// Random location
			renderers[i].transform.localPosition = new Vector3(
				Random.Range(-xLim, xLim), Random.Range(-yLim, yLim), 0);
		}
	}
}
