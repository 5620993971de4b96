/*
 * A health bar showing a DamageDealer's HP fraction. Each Refresh makes it fully opaque, waits 1.5
 * s, fades it out and then hands it back to FloatingGUI.
 */
using System.Collections;
using UnityEngine;

public class Healthbar : FloatingElement
{
	UISlider slider;
	DamageDealer dd;
	UIPanel panel;
	float duration = 1.5f;
	float fadeSpeed = 3f;

	protected override void Awake ()
	{
		base.Awake();
		slider = GetComponent<UISlider>();
		panel = GetComponent<UIPanel>();
	}

	public void SetDamageDealer( DamageDealer dd )
	{
		this.dd = dd;
	}

	public void Refresh()
	{
		// HP is divided by the max HP at the dealer's idx; for example, 25 of 100 gives 0.25,
		// clamped to 0.01 to 1.
		slider.value = Mathf.Clamp ((float)dd.HP / dd.data.maxHP[dd.idx], 0.01f, 1f);
		
		if(duration >= 0)
		{
			panel.alpha = 1;
			// Stopping the running routines restarts the timer, so repeated hits keep the bar
			// visible.
			StopAllCoroutines();
			StartCoroutine( DurationRoutine() );
		}
	}

	IEnumerator DurationRoutine()
	{
		yield return new WaitForSeconds( duration );
		yield return StartCoroutine( FadeOutRoutine() );
		FloatingGUI.instance.RetriveHealthbar( dd );
	}

	IEnumerator FadeOutRoutine()
	{
		// At fadeSpeed 3, alpha drops from 1 below 0.01 in about a third of a second.
		while( panel.alpha >= .01f )
		{
			panel.alpha -= Time.deltaTime * fadeSpeed;
			yield return null;
		}
	}
}
