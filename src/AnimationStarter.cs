using UnityEngine;

public class AnimationStarter : MonoBehaviour 
{
	//link to the animation to play
	public string animToPlay;

	void Awake ()
	{
		//get animator
		Animator anim = GetComponent<Animator>();
		//if exist - play animation with random frame
		if (anim != null)
		{
			// A random normalized start time keeps copies of the same animation out of step.
			anim.CrossFade(animToPlay, 0, 0, Random.value);
		}

		//permanantely delete self
		Destroy(this);
	}
}
