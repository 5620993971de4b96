using UnityEngine;
using System.Collections.Generic;

public class IsleStat : MonoBehaviour
{
	public MapEnemy enemy;
	public List<Altar> altars;
	public LootChest chest;

	//For backend stuff
	public RangeLimits limits;
	public Dictionary<AttachSide,Dictionary<int,int>> limitMap;
	public Dictionary<AttachSide,GameObject> attachPoints;

	public List<AttachSide> isleCons;

	/// <summary>
	/// Returns x as the free run from the attach point to the range end along the side, y as the
	/// signed point width; a zero vector means side and align lie on the same axis.
	/// </summary>
	public Vector2 getRestrict(AttachSide side, AttachSide align, bool exit = false)
	{
		//Easy determination, both positive or the negative are flipped...
		if((int)side/2==(int)align/2)
			return Vector2.zero;

		Vector2	ret = Vector2.zero;
		//go straight across to see our crossover point...

		if(exit)
			align = (AttachSide)((int)align+1-2*((int)align%2));
		
		GameObject point = attachPoints[side];
		int loc;
		
		//bah, x axis is really z in dungeonness...blah, whatever, have to switch places...
		if((int)align>1)
			loc = (int)point.transform.localPosition.z;
		else
			loc = (int)point.transform.localPosition.x;
		
		//Ok, this assume that the space available is positive for align...
		if((int)align%2==1)
			ret.x = 1+loc - (limits.sRange(side).x);
		else
			ret.x = 1+limits.sRange(side).y - loc - (int)(point.collider.bounds.size.x);

		// With no room left, y stays 0.
		if(ret.x<=0)
			return ret;

		// Odd sides give a negative sign: width 3 gives 2 for an even side and -2 for an odd one.
		ret.y = (1-2*((int)side%2))*(point.collider.bounds.size.x-1);
		return ret;
	}
}
