/*
 * Pooled particle effect that despawns once its particle system and children stop being alive. It
 * can copy a target's position and rotation every frame. Despawning clears alive, which ends any
 * follow loop so a reused instance stops tracking its old target.
 */
using UnityEngine;
using System.Collections;

public class SpawnableShuriken : SpawnableProp
{
    private bool alive;
    private Transform target;

    protected override void OnSpawned(SpawnPool spawnPool)
    {
        base.OnSpawned(spawnPool);
        alive = true;
        StartCoroutine(ExpireRoutine());
    }

    protected override void OnDespawned()
    {
        base.OnDespawned();
        particleSystem.Clear(true);
        alive = false;
        target = null;
    }

    public void SetTarget(Transform target)
    {
        this.target = target;
        StartCoroutine(FollowTarget());
    }

    IEnumerator FollowTarget()
    {
        while (alive && target)
        {
            transform.position = target.position;
            transform.rotation = target.rotation;
            yield return null;
        }
    }

    protected override IEnumerator DurationRoutine()
    {
        while (particleSystem.IsAlive(true))
            yield return new WaitForSeconds(0.5f);
    }
}
