/*
 * A clickable floating notification tied to one object, with a color tween used for an alert
 * state. SetNotification sets the text and owner and plays the fade-in animation. A click raises
 * onPress with the owner. Deactivate fades the notification out, waits for the animation to end
 * and then raises onDeactivate. The deactivateRoutineDone flag blocks overlapping deactivations
 * and delayed color changes during a fade-out.
 */
using UnityEngine;
using System.Collections;

public class FloatingNotification : FloatingElement
{
	UILabel label;
	public EventHandler onPress;
	public EventHandler onDeactivate;
	public MonoBehaviour bindedObject { get; private set; }

	// this is for the color routine
	TweenColor tweenColor;
	bool deactivateRoutineDone = true;

	public delegate void EventHandler( MonoBehaviour monoBehaviour );

	protected override void Awake()
	{
		base.Awake();
		label = GetComponentInChildren<UILabel>();
		tweenColor = GetComponent<TweenColor>();
	}

	public void ToggleColor( bool alert )
	{
		StartCoroutine( ToggleColorRoutine( alert ) );
	}

	/// <summary>
	/// Unlike ToggleColor, this runs immediately and restarts the tween from an end instead of
	/// continuing from its current value.
	/// </summary>
	public void ToggleColorInstant( bool alert )
	{
		if( alert )
		{
			tweenColor.PlayReverse();
			tweenColor.ResetToBeginning();
			tweenColor.PlayForward();
		}
		else
		{
			tweenColor.PlayForward();
			tweenColor.ResetToBeginning();
			tweenColor.PlayReverse();
		}
	}

	IEnumerator ToggleColorRoutine( bool alert )
	{
		// Waiting until the end of the frame lets a Deactivate call made later in the same frame
		// clear the flag first, in which case the color is left untouched.
		yield return new WaitForEndOfFrame();
		if( deactivateRoutineDone )
		{
			if( alert )
			{
				tweenColor.PlayForward();
			}
			else
			{
				tweenColor.PlayReverse();
			}
		}
	}

	public void SetNotification( string text, MonoBehaviour mb )
	{
		label.text = text;
		bindedObject = mb;
		animation.PlayForward( "NotificationFade" );
	}

	public void Activate()
	{
		if( onPress != null )
		{
			onPress( bindedObject );
		}
	}

	public void Deactivate()
	{
		if( deactivateRoutineDone )
		{
			StartCoroutine( DeactivateRoutine() );
		}
	}

	/// <summary>
	/// Disabling the object stops its coroutines, so an interrupted fade-out would otherwise leave
	/// the flag false and block every later Deactivate.
	/// </summary>
	void OnDisable()
	{
		deactivateRoutineDone = true;
	}

	// Called from UI
	public void OnClick()
	{
		Activate();
	}

	IEnumerator DeactivateRoutine()
	{
		deactivateRoutineDone = false;
		animation.PlayBackward( "NotificationFade" );
		
		// Polls once per frame until the legacy Animation stops playing.
		while( animation.isPlaying ) { yield return null;}
		
		if( onDeactivate != null )
		{
			onDeactivate( bindedObject );
		}

		deactivateRoutineDone = true;
	}
}
