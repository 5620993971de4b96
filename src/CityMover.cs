using UnityEngine;

/// <summary>
/// City walker on its home's island: soldiers and heroes stroll around their building, builders
/// walk around a construction site and hammer at the scaffold. It rests (or works) a random time
/// between the two given times, then walks to a new spot.
/// </summary>
public class CityMover : Unit
{
	[SerializeField] private float speed = 1f;

	CityBuilding home;
	bool builder;
	float minRest, maxRest;
	float nextWalk;
	bool walking;
	// Local to the island that the walker shares with its home.
	Vector3 goal;

	/// <summary>
	/// smooth: the walker comes out of the building at once; otherwise it first rests where it was
	/// put.
	/// </summary>
	public void Set(CityBuilding home, bool smooth, float minRest, float maxRest)
	{
		this.home = home;
		this.minRest = minRest;
		this.maxRest = maxRest;

		if (smooth)
		{
			transform.localPosition = home.transform.localPosition;
			Walk();
		}
		else
			Rest();
	}

	public void Build(CityBuilding site, bool smooth, float minRest, float maxRest)
	{
		builder = true;
		Set(site, smooth, minRest, maxRest);
	}

	void Update()
	{
		if (!home)
			return;
		if (!walking)
		{
			if (Time.time >= nextWalk)
				Walk();
			// Builders keep hammering while they rest.
			else if (builder && animation && !animation.isPlaying)
				Mover.PlayAnim(animation, Mover.anim.hit);
			return;
		}

		transform.localPosition = Vector3.MoveTowards(transform.localPosition, goal, speed * Time.deltaTime);
		if (transform.localPosition == goal)
			Rest();
	}

	void Walk()
	{
		goal = builder ? SitePoint() : home.GetRandomLocalPoint();
		walking = true;
		Mover.Face(transform, transform.position + goal - transform.localPosition);
		Mover.PlayAnim(animation, Mover.anim.walk);
	}

	void Rest()
	{
		walking = false;
		nextWalk = Time.time + Random.Range(minRest, maxRest);
		if (builder)
		{
			Mover.Face(transform, home.transform.position);
			Mover.PlayAnim(animation, Mover.anim.hit);
		}
		else
			Mover.PlayAnim(animation, Mover.anim.stay);
	}

	/// <summary>
	/// A spot just outside the scaffold, which stands half the building's size around its centre.
	/// </summary>
	Vector3 SitePoint()
	{
		float half = home.data.data.size * 0.5f + 0.3f;
		float along = Random.Range(-half, half);
		float edge = Random.value > 0.5f ? half : -half;
		Vector3 offset = Random.value > 0.5f ? new Vector3(edge, 0f, along) : new Vector3(along, 0f, edge);
		return home.transform.localPosition + offset;
	}
}
