/*
 * Steps a unit along its movePath each frame, turning it at every reached waypoint; after the last
 * waypoint it stops the unit, fires unitReached and removes itself.
 */
using UnityEngine;

public class CinematicMover : TriggerBase
{
	public Attacker unit;
	public Vector3 target;

	public TriggerEvent unitReached;

	void Update()
	{
		if (unit.movePath.Count == 0)
		{
			return;
		}
		if (Vector3.Distance(transform.position, unit.movePath[0]) < 0.05f)
		{
			if (unit.movePath.Count > 1)
			{
				unit.movePath.RemoveAt(0);
				unit.CheckAnimDirection(unit.movePath[0]);
			}
			else
			{
				unit.movePath.Clear();
				unit.changeAnim(Mover.anim.stay);

				if (unitReached != null)
				{
					unitReached();
				}
				// Only this component is destroyed, which ends the per-frame steering while the
				// unit's GameObject stays.
				Object.Destroy(this);
			}
		}
		else
		{
			unit.MoveTo(unit.movePath[0]);
		}
	}
}
