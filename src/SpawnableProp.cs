/*
 * Base for pooled objects: OnSpawned records the owning pool, and Despawn returns the object to it
 * and reparents it under the pool. ExpireRoutine waits out DurationRoutine, one frame by default,
 * then despawns; a level load despawns too.
 */
using UnityEngine;
using System.Collections;

public class SpawnableProp : MonoBehaviour
{
    protected SpawnPool pool;

    protected virtual void OnSpawned(SpawnPool pool)
    {
        this.pool = pool;
    }

    protected virtual void OnDespawned()
    {
    }

    private void OnLevelWasLoaded()
    {
        Despawn();
    }

    protected virtual void Despawn()
    {
        if (this.pool == null)
            return;
        pool.Despawn(this.transform);
        this.transform.parent = pool.transform;
    }

    protected virtual IEnumerator ExpireRoutine()
    {
        yield return StartCoroutine(DurationRoutine());
        Despawn();
    }

    protected virtual IEnumerator DurationRoutine()
    {
        yield return null;
    }
}
