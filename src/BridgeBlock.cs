/*
 * Picks a worker stand point on a block's edges. x blocks offer two points along x, z blocks two
 * along z, and corners all four. close chooses the nearest point, otherwise the farthest.
 */
using UnityEngine;
using System.Collections.Generic;

public class BridgeBlock : MonoBehaviour {
	public enum BridgeBlockType {x=0,z,corner};
	public BridgeBlockType type;
	
	public Vector3 getPoint(Vector3 currentPos, bool close=true){
		List<Vector3> points = new List<Vector3>();
		if(type!=BridgeBlockType.z){
			points.Add(transform.position+new Vector3(-.15f,0,1));
			points.Add(transform.position+new Vector3(2.15f,0,1));
		}
		if(type!=BridgeBlockType.x){
			points.Add(transform.position+new Vector3(1,0,-.15f));
			points.Add(transform.position+new Vector3(1,0,2.15f));
		}
		int minIndex = 0;
		float min = Vector3.Distance(currentPos,points[0]);
		for(int i = 1; i<points.Count;i++){
			float dist = Vector3.Distance(currentPos,points[i]);
			// With close false the test becomes dist >= min, so ties go to the later point.
			if(close == dist < min){
				min=dist;
				minIndex=i;
			}
		}
		
		return points[minIndex];
	}
}
