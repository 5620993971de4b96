/*
 * A floating arrow whose first child is rotated about z to point down, left or right, while the
 * parent keeps following its target.
 */
using UnityEngine;

public class FloatingPointer : FloatingElement
{
	public UI2DSprite sprite;
	readonly Vector3 downEulers = Vector3.zero;
	readonly Vector3 leftEulers = new Vector3( 0f, 0f, 90f );
	readonly Vector3 rightEulers = new Vector3( 0f, 0f, -90f );

	public void TurnDown()
	{
		Turn( downEulers );
	}

	public void TurnLeft()
	{
		Turn( leftEulers );
	}

	public void TurnRight()
	{
		Turn( rightEulers );
	}

	void Turn( Vector3 targetEulers )
	{
		// Rotating only the child leaves the parent's position and scale, which are set every
		// LateUpdate, untouched.
		transform.GetChild( 0 ).transform.localEulerAngles = targetEulers;
	}
}
