using System.Collections;
using UnityEngine;

/// <summary>
/// Draws a spawned particle system to this GUI element and calls onParticleHit once for each
/// particle that arrives. The emission says how many particles the system carries.
/// </summary>
public class ParticleAttractor2D : MonoBehaviour
{
	public delegate void ParticleHitHandler();
	public ParticleHitHandler onParticleHit;

	[SerializeField]
	private float flightTime=0.6f;
	// Delay between two particles reaching the attractor.
	[SerializeField]
	private float hitInterval=0.05f;

	public void Add(ParticleSystem ps, EmissionControl emission)
	{
		StartCoroutine(AttractRoutine(ps, ParticleCount(emission)));
	}

	private static int ParticleCount(EmissionControl emission)
	{
		switch(emission)
		{
			case EmissionControl.One: return 1;
			case EmissionControl.Two: return 2;
			case EmissionControl.Three: return 3;
			case EmissionControl.Few: return 5;
			case EmissionControl.Several: return 10;
			default: return 20;
		}
	}

	// Runs on the attractor, so the hits still arrive if the pooled effect expires on the way.
	private IEnumerator AttractRoutine(ParticleSystem ps, int count)
	{
		Transform t=ps.transform;
		Vector3 start=t.position;
		for(float time=0f; time<flightTime; time+=Time.deltaTime)
		{
			t.position=Vector3.Lerp(start, transform.position, time/flightTime);
			yield return null;
		}
		t.position=transform.position;
		for(int i=0; i<count; i++)
		{
			onParticleHit();
			yield return new WaitForSeconds(hitInterval);
		}
		// Every particle has been taken in: the stopped, emptied system lets its pooled effect expire.
		ps.Stop();
		ps.Clear(true);
	}
}
