/*
 * Pooled ghost prop that randomizes its look when spawned, then animates and expires. DelayRoutine
 * picks a scale between 1.1 and 1.35, mirrors x half the time, shifts and turns to the isometric
 * view, waits 0.25 to 0.75 s, plays the animation and after 1 s starts ExpireRoutine.
 */
using UnityEngine;
using System.Collections;

public class Ghost : SpawnableAnimatedProp
{
	private static float minScale = 1.1f;
	private static float maxScale = 1.35f;
	private static float minDelay = 0.25f;
	private static float maxDelay = 0.75f;
    private static Vector3 offset = new Vector3(0.2f, 0.8f, 0.2f);

	protected override void OnSpawned(SpawnPool pool)
	{
		base.OnSpawned(pool);

		StartCoroutine(DelayRoutine());
	}

	IEnumerator DelayRoutine()
	{
		Vector3 scale = Vector3.one * Random.Range(minScale, maxScale);
		if(Random.value > 0.5f)
			scale.x = - scale.x;

        transform.position += offset;
		transform.rotation = Hash.isometricRotation;
		transform.localScale = scale;
		yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
		animation.Play();

		yield return new WaitForSeconds(1f);
		StartCoroutine(ExpireRoutine());
	}
}
