/*
 * Keeps the prop alive while its animation plays, polling every half second.
 */
using UnityEngine;
using System.Collections;

public class SpawnableAnimatedProp : SpawnableProp
{
    protected override IEnumerator DurationRoutine()
    {
        while (this.animation.isPlaying)
            yield return new WaitForSeconds(0.5f);
    }
}
