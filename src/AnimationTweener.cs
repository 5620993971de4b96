using UnityEngine;

/// <summary>
/// Plays the legacy Animation's clip forward and backward, as a tweener would.
/// </summary>
public class AnimationTweener : MonoBehaviour
{
	public void PlayForward()
	{
		Play(1f);
	}

	public void PlayReverse()
	{
		Play(-1f);
	}

	public void ResetToBeginning()
	{
		// Stopping rewinds the clip.
		animation.Stop();
	}

	private void Play(float speed)
	{
		AnimationState state=animation[animation.clip.name];
		// A stopped clip starts from its own end of the direction; a playing one turns where it is.
		if(!animation.isPlaying)
		{
			state.normalizedTime=speed>0f ? 0f : 1f;
		}
		state.speed=speed;
		animation.Play();
	}
}
