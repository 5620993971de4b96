/*
 * Animates a counter label and a progress bar toward a target integer. NewValue records the target
 * and restarts ValueTweenRoutine, which eases currentValue toward it each frame, pulses the icon,
 * and redraws. InstantSet and Reset bypass the animation, and SetLimit sets the value that fills
 * the bar.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIProgressBar))]

public class ResourceBar : MonoBehaviour
{
	int currentValue;
	int targetValue;
	/// <summary>
	/// Stays 0 until SetLimit is called; dividing a positive value by it then gives infinity, which
	/// Clamp01 makes a full bar, and a zero value gives an empty bar.
	/// </summary>
	float maxValue;
	float progressTargetValue;
	string format = "{0}";
	
	[SerializeField] UILabel label;
	public UIProgressBar progress;
	[SerializeField] UI2DSprite icon;
	[SerializeField] float tweenSpeed = 3;
	
	/// <summary>
	/// pumpDone blocks a new icon pulse for a short random time. lerpDone keeps more than one
	/// ease-back routine from running.
	/// </summary>
	bool pumpDone = true,lerpDone = true;
	
	void OnLevelWasLoaded ()
	{
		PumpReset();
	}
	
	public int value {
		get {
			return targetValue;
		}
		set {
			NewValue(value);
		}
	}
	
	public void NewValue(int newValue)
	{
		targetValue = newValue;
		progressTargetValue = newValue > 0 ? Mathf.Clamp01(newValue / maxValue) : 0;
		
		// A coroutine cannot start on an inactive object, so in that case only the target changes.
		// The display catches up on a later NewValue call made while the object is active.
		if(gameObject.activeInHierarchy) {
			StopCoroutine("ValueTweenRoutine");
			StartCoroutine("ValueTweenRoutine");
		}
	}
	
	/// <summary>
	/// Empties the bar and moves the counter without redrawing the label.
	/// </summary>
	public void Reset(int newValue)
	{
		if(progress) {
			progress.value = 0;
		}
		currentValue = newValue;
	}
	
	public void InstantSet(int newValue)
	{
		currentValue = newValue;
		
		if(progress) {
			progress.value = newValue > 0 ? Mathf.Clamp01(newValue / maxValue) : 0;
		}
		
		Refresh();
	}
	
	IEnumerator ValueTweenRoutine()
	{
		while(currentValue != targetValue || progress.value != progressTargetValue)
		{
			// Rounding away from the current value moves it at least one step per frame while
			// deltaTime is positive. For example, current 0, target 100 and a factor of 0.05 lerp
			// to 5, which becomes 5; near the end, 99.95 ceils to 100 and the loop ends.
			currentValue = targetValue > currentValue ? Mathf.CeilToInt(Mathf.Lerp(currentValue, targetValue, Time.deltaTime*tweenSpeed)) : Mathf.FloorToInt(Mathf.Lerp(currentValue, targetValue, Time.deltaTime*tweenSpeed));
			IconPump();
			Refresh();
			yield return null;
		}
	}
	
	void Refresh()
	{
		if(label) {
			label.text = string.Format(format, currentValue);
		}
		if(progress) {
			progress.value = currentValue > 0 ? Mathf.Clamp01(currentValue / maxValue) : 0;
		}
	}
	
	public void SetLimit(int maxValue)
	{
		this.maxValue = maxValue;
		// A running tween ends on the bar's value under the new limit.
		progressTargetValue = targetValue > 0 ? Mathf.Clamp01(targetValue / this.maxValue) : 0;
		
		Refresh();
	}
	
	void PumpReset ()
	{
		pumpDone = true;
		lerpDone = true;
		icon.transform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// Scales the icon to between 1.1 and 1.2 times its size, then eases it back to 1. Calls made
	/// while a pulse is still blocked are ignored.
	/// </summary>
	public void IconPump ()
	{
		if (pumpDone && icon)
		{
			icon.transform.localScale = Vector3.one*Random.Range(1.1f,1.2f);
			StartCoroutine(IconPumpRoutine());
			if (lerpDone) {
				StartCoroutine(IconLerpRoutine());
			}
		}
	}
	
	IEnumerator IconPumpRoutine ()
	{
		pumpDone = false;
		yield return new WaitForSeconds(Random.Range(0.05f,0.1f));
		pumpDone = true;
	}
	
	IEnumerator IconLerpRoutine ()
	{
		lerpDone = false;
		while (true)
		{
			icon.transform.localScale = Vector3.Lerp(icon.transform.localScale,Vector3.one,Time.deltaTime*5f);
			if (icon.transform.localScale.y<1.01f)
			{
				icon.transform.localScale = Vector3.one;
				lerpDone = true;
				break;
			}
			
			yield return null;
		}
	}
}
