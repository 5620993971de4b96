using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// Explore-map hero: walks an A* path to a point, and its sidekick keeps up with it.
/// </summary>
public class Hero : Mover
{
	public Hero sidekick;
	public bool moved;

	const float followDistance = 0.8f;

	List<Vector3> movePath = new List<Vector3>();
	int curPoint;
	bool exactPoint;
	bool alone;
	// Walking on the hero's Follow, not on an order of its own (an altar for the enchantress).
	bool following;
	float nextPathTime;
	float nextFollowTime;

	/// <summary>
	/// instantPath: a new order, pathed at once (a held press asks every frame and is repathed a few
	/// times a second). alone: the sidekick stays behind. exactPoint: the walk ends on the path's
	/// end point (the point itself where reachable), not on the centre of its node.
	/// </summary>
	public void MoveToPoint(Vector3 point, bool instantPath = false, bool alone = false, bool exactPoint = false)
	{
		if (!instantPath && moved && Time.time < nextPathTime)
			return;

		nextPathTime = Time.time + 0.25f;
		following = false;
		this.exactPoint = exactPoint;
		this.alone = alone;

		var path = ABPath.Construct(trans.position, point, OnPathCalc, false);
		AstarPath.StartPath(path, instantPath);
	}

	private void OnPathCalc(Path path)
	{
		if (this == null)
			return;

		// The exact end point goes in before the funnel, so the last straight step is checked too.
		if (exactPoint && path.vectorPath.Count > 0)
			path.vectorPath[path.vectorPath.Count - 1] = ((ABPath)path).endPoint;
		if (path.vectorPath.Count > 1)
			Modify.Funnel(path);
		movePath = path.vectorPath;

		if (movePath.Count == 0)
		{
			Stay();
			return;
		}

		// The first point is the start node, which the hero already stands on.
		curPoint = movePath.Count > 1 ? 1 : 0;
		moved = true;
		CheckAnimDirection(movePath[curPoint]);
	}

	public void Stay()
	{
		moved = false;
		changeAnim(anim.stay);
	}

	protected virtual void Update()
	{
		if (!moved)
			return;

		if (!alone && sidekick != null && Time.time >= nextFollowTime)
			Follow();

		if ((trans.position - movePath[curPoint]).sqrMagnitude > 0.0001f)
			MoveTo(movePath[curPoint]);
		else if (curPoint < movePath.Count - 1)
		{
			curPoint++;
			CheckAnimDirection(movePath[curPoint]);
		}
		else
		{
			Stay();
			if (!alone && sidekick != null)
				Follow();
		}
	}

	/// <summary>
	/// Twice a second, and on arrival, a sidekick farther than followDistance walks to a spot that
	/// far from the hero, on its own side, unless it is walking on an order of its own.
	/// </summary>
	void Follow()
	{
		nextFollowTime = Time.time + 0.5f;
		if (sidekick.moved && !sidekick.following)
			return;
		Vector3 offset = sidekick.transform.position - trans.position;
		offset.y = 0f;
		if (offset.sqrMagnitude > followDistance * followDistance)
		{
			sidekick.MoveToPoint(trans.position + offset.normalized * followDistance, true, false, true);
			sidekick.following = true;
		}
	}
}
