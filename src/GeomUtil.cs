using UnityEngine;

public class GeomUtil : MonoBehaviour 
{
	
	/// <summary>
	/// Diagonal axes split the plane into quarters along the rectangle's diagonals.
	/// </summary>
	private static Vector3 TURNED_RIGHT = new Vector3(1f,0f,1f);
	private static Vector3 TURNED_FORWARD = new Vector3(1f,0f,-1f);
	//PROPERTY METHOD
	//finds the closest point to p inside the bounds of the rectangle
	public static Vector3 GetClosestPoint(Vector3 p, Bounds bounds)
	{
		//shifting the point to the origin
		Vector3 offset = p - bounds.center;
		//getting the center global coordinates
		Vector3 rslt =  bounds.center;
		
		//calculating the projection of the vector from origin to the crossed point to the rectangle forward vector.
		float norm = Vector3.Dot(offset, Vector3.right);
		//if projection's lenght is more than extents - will set it into extents
		if(norm > bounds.extents.x) norm = bounds.extents.x;
		if(norm < -bounds.extents.x) norm = -bounds.extents.x;
		
		//adding the vector of projections global position to find the closest point global poistion on rectangle
		rslt += Vector3.right*norm;
		
		//both for dimensions
		norm = Vector3.Dot(offset, Vector3.forward);
		if(norm > bounds.extents.z) norm = bounds.extents.z;
		if(norm < -bounds.extents.z) norm = -bounds.extents.z;
		
		rslt += Vector3.forward*norm;
		//return the closest point to p
		return rslt;
	}
	//RADIUS BASED METHOD
	//Gets the point A distancd from B in the closest direction
	public static Vector3 GetClosestPoint(Vector3 a, Vector3 b, float distance)
	{
		//calculate the distance
		float length = Mathf.Sqrt(Mathf.Pow(b.x - a.x, 2f) + Mathf.Pow(b.z - a.z, 2f));
		//calulate the ballance factor, which is the necessary shift amount with regard to the total length
		float ballance = distance/length;
		//obtain the new catesian coordinates via ballance factor
		Vector3 rslt = Vector3.zero;
		rslt.x = (1f-ballance)*a.x + ballance*b.x;
		rslt.z = (1f-ballance)*a.z + ballance*b.z;
		//return the point, which is the specified distance to B from A in A-B direction
		return rslt;
	}
	//Gets the point that is defined by bounds but is deviated by factor from the specified point
	public static Vector3 GetDisplacedPoint(Vector3 p, Bounds bounds, float factor)
	{
		Vector3 offset = p - bounds.center;
		//zero coordinates
		Vector3 rslt = Vector3.zero;
		
		//We should determine to which quarter p belongs
		float x = Vector3.Dot(offset, TURNED_RIGHT);
		float z = Vector3.Dot(offset, TURNED_FORWARD);
		
		if(x > 0)
		{
			if(z > 0)
				rslt += new Vector3(bounds.extents.x, 0f, bounds.extents.z - bounds.size.z * factor);
			else
				rslt += new Vector3(bounds.extents.x - bounds.size.x*factor, 0f, bounds.extents.z);
		}
		else
		{
			if(z > 0)
				rslt += new Vector3(bounds.extents.x - bounds.size.x*factor, 0f, -bounds.extents.z);
			else
				rslt += new Vector3(-bounds.extents.x, 0f, bounds.extents.z - bounds.size.z*factor);
		}
		
		return rslt;
	}
	
	//PROPERTY METHOD
	//finds the closest point to p inside the bounds of the rectangle, mirrored through the center
	public static Vector3 RevertClosestPoint(Vector3 p, Bounds bounds)
	{
		//shifting the point to the origin
		Vector3 offset = p - bounds.center;
		//getting the center global coordinates
		Vector3 rslt =  bounds.center;
		// The result is flattened to y = 0, unlike GetClosestPoint.
		rslt.y = 0;
		
		//calculating the projection of the vector from origin to the crossed point to the rectangle forward vector.
		float norm = Vector3.Dot(offset, Vector3.right);
		//if projection's lenght is more than extents - will set it into extents
		if(norm > bounds.extents.x) norm = bounds.extents.x;
		if(norm < -bounds.extents.x) norm = -bounds.extents.x;
		
		//subtracting the projection to mirror the closest point through the center
		rslt += -Vector3.right*norm;
		
		//both for dimensions
		norm = Vector3.Dot(offset, Vector3.forward);
		if(norm > bounds.extents.z) norm = bounds.extents.z;
		if(norm < -bounds.extents.z) norm = -bounds.extents.z;
		
		rslt += -Vector3.forward*norm;
		//return the mirrored closest point to p
		return rslt;
	}
}
