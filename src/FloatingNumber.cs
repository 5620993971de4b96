/*
 * A number popup that rises from a fixed world position while it fades and rescales along
 * inspector curves. When the fade finishes it calls onFadeDone with itself, so the caller can
 * reclaim it. WorldSpaceUpdate is overridden to follow targetPosition instead of a Transform and
 * to apply the curve scale.
 */
using UnityEngine;
using System.Collections;

public class FloatingNumber : FloatingElement
{
	UILabel label;
	public EventHandler onFadeDone;
	Vector3 targetPosition;
	static float fadeSpeed = 2f;
	static float flySpeed = 5f;
	static float shrinkSpeed = 4f;
	static Vector3 targetScale = Vector3.one * 0.5f;
	[SerializeField]
	AnimationCurve fadeCurve;
	[SerializeField]
	AnimationCurve scaleCurve;
	float scale = 1f;

	public delegate void EventHandler( FloatingElement floatingElement);

	protected override void Awake()
	{
		base.Awake();
		label = GetComponentInChildren<UILabel>();
	}

	public void SetNumber( int number, Color color, Vector3 position, EventHandler onFadeFunc )
	{
		onFadeDone = onFadeFunc;
		label.text = number.ToString();
		label.color = color;
		targetPosition = position;
		offset = Vector3.zero;

		StartCoroutine( FadeOut() );
	}

	IEnumerator FadeOut()
	{
		Color color = label.color;
		scale = scaleCurve.Evaluate( 0f  );
		float scaleCurveProgress = 0f;
		float fadeCurveProgress = 0f;

		while( fadeCurveProgress < 1f )
		{
			yield return null;

			// With fadeSpeed 2 the loop ends after about 0.5 s, roughly 30 frames at 60 fps. The
			// scale progress, at speed 4, passes 1 after about 0.25 s, so the scale curve is
			// evaluated past its end for the rest of the fade.
			fadeCurveProgress += Time.deltaTime * fadeSpeed;
			scaleCurveProgress += Time.deltaTime * shrinkSpeed;

			label.color = Color.Lerp( color, Color.clear, fadeCurve.Evaluate( fadeCurveProgress ) );
			scale = scaleCurve.Evaluate( scaleCurveProgress );
			// The number rises at 5 units per second, about 2.5 units over a full fade.
			offset.y += Time.deltaTime * flySpeed;
		}

		if( onFadeDone != null )
		{
			onFadeDone( this );
		}
	}

	protected override void WorldSpaceUpdate ()
	{
		// Uses the same zoom-based scale as the base class, multiplied by the curve-driven scale
		// from FadeOut.
		transform.localScale = Vector3.one * Mathf.Lerp(.5f, 1 , GameCamera.scaleFactor) * scale;
		pos = Camera.main.WorldToViewportPoint( targetPosition + offset + Vector3.up * 2 );
		pos = GUIManager.guiCamera.ViewportToWorldPoint( pos );
		pos.z = 0f;
		transform.position = pos;
	}
}
