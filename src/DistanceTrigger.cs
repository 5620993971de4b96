using UnityEngine;

/// <summary>
/// Fires once when walker is within distance of this object, then removes itself.
/// </summary>
public class DistanceTrigger : TriggerBase
{
    //walker object, whose position we will compare
	public Transform walker;
    //distance to reach
	public float distance;
    //event which is called when distance is reached
	public TriggerEvent walkerInRadius;

	void Update () 
	{
        //if path left between walker and center is lower then needed distance
		if(Vector3.Distance(walker.position, transform.position) <= distance)
		{
            //if object waits for this event
            if (walkerInRadius != null)
                walkerInRadius();
            //we do not need thin trigger anymore
            Destroy(this);
		}
	}
}
