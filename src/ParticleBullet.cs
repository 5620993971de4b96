/*
 * Bullet drawn by a child particle system. Emission starts when it is enabled, and Fade stops it
 * and waits in 0.5 s steps until all particles die. Disabling clears and rewinds the particles for
 * pool reuse.
 */
using UnityEngine;
using System.Collections;

public class ParticleBullet : Bullet
{
	private ParticleSystem ps;

	protected override void Awake()
	{
		base.Awake();
		ps = transform.GetChild(0).particleSystem;
	}

	void OnEnable()
	{
		transform.StartEmission();
	}

	void OnDisable()
	{
		ps.Clear(true);
        BattlesExtension.RewindParticles(transform);
        
	}

	protected override IEnumerator ImpactEffect()
	{
        yield return null;
	}

    protected override IEnumerator Fade()
    {
        transform.StopEmission();
        while (ps.IsAlive(true))
            yield return new WaitForSeconds(0.5f);
    }
}
