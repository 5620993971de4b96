/*
 * Static extension helpers that rotate a vector about the Y axis, find a descendant transform by
 * name, set an Animation clip's speed and start position before playing it, and switch emission on
 * or off for, or rewind, every particle system under a transform. The static fields are scratch
 * storage shared by all callers and overwritten on each call.
 */
using UnityEngine;

public static class BattlesExtension 
{
	static float sin;
	static float cos;
	static float tx;
	static float tz;

    /// <summary>
    /// Rotates v about the Y axis by angle in radians and leaves y alone; for v (1,0,0) and angle
    /// π/2, sin 1 and cos 0 give x 0 and z -1, so the result is (0,0,-1).
    /// </summary>
    public static Vector3 RotateY(this Vector3 v, float angle)
	{
		sin = Mathf.Sin(angle);
		cos = Mathf.Cos(angle);
		
		tx  = v.x;
		tz  = v.z;
		v.x = cos * tx + sin * tz;
		v.z = cos * tz - sin * tx;
		
		return v;	
    }

    /// <summary>
    /// Depth-first search that checks target itself before its children and returns the first
    /// transform whose name matches, or null when none does.
    /// </summary>
    public static Transform Search(this Transform target, string name)
    {
        if (target.name == name) return target;

        for (int i = 0; i < target.childCount; ++i)
        {
            Transform found = Search(target.GetChild(i), name);
            if (null != found) return found;
        }

        return null;
    }

    static ParticleSystem[] particleSystems;
    static ParticleSystem rootParticleSystem;

    public static bool Play(this Animation target, string animationName, float speed, float normalizedTime)
    {
        target[animationName].speed = speed;
        target[animationName].normalizedTime = normalizedTime;
        return target.Play(animationName);
    }

    public static bool PlayForward(this Animation target, string animationName)
    {
        target[animationName].speed = 1.0f;
        target[animationName].normalizedTime = 0.0f;
        return target.Play(animationName);
    }

    /// <summary>
    /// Starts at the end of the clip, normalizedTime 1, with speed -1, so it plays toward the
    /// start.
    /// </summary>
    public static bool PlayBackward(this Animation target, string animationName)
    {
        target[animationName].speed = -1.0f;
        target[animationName].normalizedTime = 1.0f;
        return target.Play(animationName);
    }

    /// <summary>
    /// Puts the clip at its start with a backward speed, the reverse pairing of GoToLastFrame.
    /// </summary>
    public static void GoToFirstFrame(this Animation target, string animationName)
    {
        target[animationName].speed = -1.0f;
        target[animationName].normalizedTime = 0.0f;
        target.Play(animationName);
    }

    public static void GoToLastFrame(this Animation target, string animationName)
    {
        target[animationName].speed = 1.0f;
        target[animationName].normalizedTime = 1.0f;
        target.Play(animationName);
    }

    public static void RewindParticles(this Transform transform)
    {
        // GetComponentsInChildren also returns a system on the transform itself, so the root is
        // reset here and again in the loop.
        particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
        rootParticleSystem = transform.particleSystem;

        if (rootParticleSystem)
        {
            rootParticleSystem.time = 0.0f;
        }

        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].time = 0.0f;
        }
    }

    /// <summary>
    /// Turns off emission and looping on each system, so no new particles are emitted while the
    /// ones already alive carry on.
    /// </summary>
    public static void StopEmission(this Transform transform)
    {
        particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
        rootParticleSystem = transform.particleSystem;

        if (rootParticleSystem)
        {
            rootParticleSystem.enableEmission = false;
            rootParticleSystem.loop = false;
        }

        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].enableEmission = false;
            particleSystems[i].loop = false;
        }
    }

    /// <summary>
    /// loop defaults to true, so a call without it makes every system emit continuously.
    /// </summary>
    public static void StartEmission(this Transform transform, bool loop = true)
    {
        particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
        rootParticleSystem = transform.particleSystem;

        if (rootParticleSystem)
        {
            rootParticleSystem.enableEmission = true;
            rootParticleSystem.loop = loop;
        }

        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].enableEmission = true;
            particleSystems[i].particleSystem.loop = loop;
        }
    }
}
