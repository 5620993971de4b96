/*
 * Steps a value once per frame in a coroutine until a subclass reports it has reached its target.
 * PlayForward and PlayReverse set the direction and the step function. Only a finished tweener
 * starts a new routine; a running one just switches target on its next step. FloatLinearTweener
 * moves a float toward from or to at a per-second speed and passes each value to onApplyValue.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class Tweener : MonoBehaviour
{
	public bool done { get; protected set; }
	public bool direction { get; protected set; }
	
	public delegate void EventDelegate( bool direction );
	public EventDelegate onFinished;
	public delegate bool TweenEventHandler();
	protected TweenEventHandler tweenFunc;
	
	protected virtual void Awake()
	{
		done = true;
		direction = false;
	}
	
	#region methods to override
	
	public virtual void ResetToBeginning()
	{
		direction = false;
		Stop();
	}
	
	public virtual void SetToFinished()
	{
		direction = true;
		Stop();
	}

	public virtual void PlayForward()
	{
		direction = true;
		tweenFunc = TweenForward;
		if( done ) StartCoroutine( TweenRoutine() );
	}

	public virtual void PlayReverse()
	{
		direction = false;
		tweenFunc = TweenReverse;
		// A coroutine cannot start on an inactive object, so reverse play is skipped there.
		if( done && gameObject.activeInHierarchy ) StartCoroutine( TweenRoutine() );
	}
	
	protected virtual IEnumerator TweenRoutine()
	{
		done = false;
		// The first step waits one frame.
		yield return null;
		while( !done )
		{
			if( tweenFunc() )
			{
				done = true;
				if( onFinished != null )
					onFinished( direction );
				yield break;
			}
			yield return null;
		}
	}

	public virtual void Stop()
	{
		done = true;
		StopAllCoroutines();
	}

	protected abstract bool TweenForward();
	protected abstract bool TweenReverse();
	public abstract void ApplyValue();
	
	#endregion
	
}

public class FloatLinearTweener : Tweener
{
	public delegate void EventHandler( float value ) ;
	
	public float value;
	public float from;
	public float to;
	public float speed;
	public float forwardSpeed;
	public float reverseSpeed;
	public EventHandler onApplyValue;
	
	#region tweening math
	public override void ResetToBeginning()
	{
		base.ResetToBeginning();
		value = from;
		ApplyValue();
	}
	
	public override void SetToFinished()
	{
		base.SetToFinished();
		value = to;
		ApplyValue();
	}
	
	public override void PlayForward()
	{
		speed=forwardSpeed;
		base.PlayForward();
	}
	
	public override void PlayReverse()
	{
		speed=reverseSpeed;
		base.PlayReverse();
	}
	
	protected override bool TweenForward()
	{
		return Tween(to);
	}

	protected override bool TweenReverse()
	{
		return Tween(from);
	}
	
	/// <summary>
	/// Moves by deltaTime * speed and clamps at the target, so the target is reached exactly.
	/// Example: from 0 toward 1 at speed 2 with 0.3 s frames gives 0.6, then 1.
	/// </summary>
	private bool Tween(float target) 
	{
		if( value < target )
		{
			value += UnityEngine.Time.deltaTime * speed;
			if(value > target) value = target;
		}
		else if( value > target )
		{
			value -= UnityEngine.Time.deltaTime * speed;
			if(value < target) value = target;
		}
		
		ApplyValue();
		
		return target==value;
	}
	#endregion
	
	public override void ApplyValue()
	{
		if (onApplyValue!=null)
			onApplyValue(value);
	}
}
