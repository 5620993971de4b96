// Stand-in for NGUI: the tweeners (alpha, scale, colour, position) and the typewriter effect, advanced each frame.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public float delay;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	[SerializeField] float mFactor;
	int mDirection = 1;
	bool mStarted;
	float mStartTime;

	// The position of the tween: 0 at "from", 1 at "to".
	public float tweenFactor { get { return mFactor; } }

	// Applies the value for the given factor to the target (exactly "from" at 0 and "to" at 1).
	protected abstract void OnUpdate(float factor);

	// The component runs while enabled: a tween plays from the frame it is enabled.
	public void Play(bool forward)
	{
		mDirection = forward ? 1 : -1;
		enabled = true;
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	// Back to the start of the current direction (the delay counts again).
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0 ? 1f : 0f;
		OnUpdate(mFactor);
	}

	void Update()
	{
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = Time.time + delay;
		}
		if (Time.time < mStartTime) return;
		mFactor += mDirection * (duration > 0f ? Time.deltaTime / duration : 1f);
		if (mFactor >= 1f || mFactor <= 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			OnUpdate(mFactor);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else OnUpdate(mFactor);
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	[SerializeField] float mAlpha = 1f;

	// The alpha of the rect (widget or panel) on this object, or the tween's own when it has none.
	public float value
	{
		get { UIRect r = GetComponent<UIRect>(); return r ? r.alpha : mAlpha; }
		set { mAlpha = value; UIRect r = GetComponent<UIRect>(); if (r) r.alpha = value; }
	}

	protected override void OnUpdate(float factor) { value = from * (1f - factor) + to * factor; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor) { value = from * (1f - factor) + to * factor; }
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;
	[SerializeField] Color mColor = Color.white;

	// The colour of the widget on this object, or the tween's own when it has none.
	public Color value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w ? w.color : mColor; }
		set { mColor = value; UIWidget w = GetComponent<UIWidget>(); if (w) w.color = value; }
	}

	protected override void OnUpdate(float factor) { value = Color.Lerp(from, to, factor); }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float factor) { value = from * (1f - factor) + to * factor; }
}

/// <summary>Reveals the text of the label on its object a few characters at a time.</summary>
public class TypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 20;
	string mFullText = "";
	string mShown;
	float mChars;
	bool mActive;

	// Starts revealing the label's current text from its first character.
	public void ResetToBeginning()
	{
		UILabel label = GetComponent<UILabel>();
		mFullText = label.text ?? "";
		mChars = 0f;
		mActive = true;
		label.text = mShown = "";
	}

	void Update()
	{
		if (!mActive) return;
		UILabel label = GetComponent<UILabel>();
		// Text set from outside while revealing becomes the text to reveal.
		if (label.text != mShown) mFullText = label.text ?? "";
		mChars += charsPerSecond * Time.deltaTime;
		int n = Mathf.Min(mFullText.Length, (int)mChars);
		label.text = mShown = mFullText.Substring(0, n);
		mActive = n < mFullText.Length;
	}
}
