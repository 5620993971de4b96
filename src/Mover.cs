using UnityEngine;

/// <summary>
/// Walking damage dealer. Its legacy Animation holds one clip per anim value ("stay", "walk",
/// "hit"); the sprite faces screen right and is mirrored to look left.
/// </summary>
public class Mover : DamageDealer
{
	public enum anim { stay, walk, hit }

	// Used when the data has no move speed (MeleeData.moveSpeed).
	[SerializeField] private float walkSpeed = 1.5f;
	const float jumpHeight = 1f;

	protected Transform trans;
	protected anim curAnimation;

	protected float speed
	{
		get
		{
			MeleeData melee = data as MeleeData;
			return melee != null ? melee.moveSpeed : walkSpeed;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		trans = transform;
	}

	public void changeAnim(anim a)
	{
		// Walk and stay keep running when asked again; hit restarts, since each swing ends in
		// its own doAttack event.
		if (a == curAnimation && a != anim.hit) return;
		curAnimation = a;
		PlayAnim(animation, a);
	}

	public static void PlayAnim(Animation an, anim a)
	{
		string clip = a.ToString();
		if (an && an[clip] != null)
			an.PlayForward(clip);
	}

	public void CheckAnimDirection(Vector3 point)
	{
		Face(trans, point);
	}

	/// <summary>
	/// Hash.isometricSide points to screen right, so the side of the point decides the mirroring.
	/// </summary>
	public static void Face(Transform t, Vector3 point)
	{
		float side = Vector3.Dot(point - t.position, Hash.isometricSide);
		if (Mathf.Abs(side) < 0.01f) return;
		Vector3 scale = t.localScale;
		scale.x = side > 0 ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
		t.localScale = scale;
	}

	/// <summary>
	/// One frame's step toward the point.
	/// </summary>
	public void MoveTo(Vector3 point)
	{
		changeAnim(anim.walk);
		trans.position = Vector3.MoveTowards(trans.position, point, speed * Time.deltaTime);
	}

	/// <summary>
	/// One frame of a jump from startPoint: the ground step of MoveTo plus a parabola that is back
	/// on the target's height on landing.
	/// </summary>
	protected void JumpTo(Vector3 point, Vector3 startPoint)
	{
		changeAnim(anim.walk);
		Vector3 pos = new Vector3(trans.position.x, point.y, trans.position.z);
		pos = Vector3.MoveTowards(pos, point, speed * Time.deltaTime);

		Vector3 span = point - startPoint;
		span.y = 0f;
		Vector3 left = point - pos;
		left.y = 0f;
		float t = span.sqrMagnitude > 0f ? 1f - Mathf.Sqrt(left.sqrMagnitude / span.sqrMagnitude) : 1f;

		pos.y = Mathf.Lerp(startPoint.y, point.y, t) + jumpHeight * 4f * t * (1f - t);
		trans.position = pos;
	}
}
