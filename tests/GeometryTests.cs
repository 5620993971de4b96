using UnityEngine;
using Xunit;

/// <summary>The closest-point rule units use to reach a building's edge.</summary>
public class GeometryTests
{
	[Fact]
	public void ClosestPointIsClampedToTheBoundsOnTheGround()
	{
		var bounds = new Bounds(new Vector3(10, 0, 10), new Vector3(4, 2, 2));
		Assert.Equal(new Vector3(12, 0, 9), GeomUtil.GetClosestPoint(new Vector3(20, 5, 0), bounds));
		Assert.Equal(new Vector3(11, 0, 10.5f), GeomUtil.GetClosestPoint(new Vector3(11, 0, 10.5f), bounds));
	}
}
