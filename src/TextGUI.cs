using UnityEngine;
using System.Collections;

#pragma warning disable 649

/// <summary>
/// Pool of message labels reused in turn; once all are in use, the oldest one is taken over.
/// </summary>
public class TextGUI : MonoBehaviour
{
	//singleton
	public static TextGUI instance;
	
	//this is the basic starting point for all text messages
	[SerializeField] UIGrid grid;
	
	//the available labels
	UILabel[] labels;
	TweenAlpha[] alphaTweeners;
	TweenScale[] scaleTweeners;
	// Each label's running fade-out, stopped when the label is taken for a new message.
	IEnumerator[] fadeOuts;
	
	//available colors
	readonly Color[] colors = new Color[]{new Color(1, 0.3529412f, 1),new Color(1,0,0),new Color(0,1,0)};
	//enum for available colors
	public enum Colors {
		Purple,Red,Green
	}
	
	//keeps track of current label, each new message is the next label in the array; once it reaches the end, it starts from the beginning
	int cursor = -1;
	
	void Awake()
	{
		//singleton
		instance = this;
		//get available labels and tweeners
		labels = grid.GetComponentsInChildren<UILabel>();
		alphaTweeners = grid.GetComponentsInChildren<TweenAlpha>();
		scaleTweeners = grid.GetComponentsInChildren<TweenScale>();
		fadeOuts = new IEnumerator[labels.Length];
		// Reuses the level-load reset to hide every label at start.
		OnLevelWasLoaded();
	}
	
	void OnDestroy ()
	{
		instance = null;
	}
	
	void OnLevelWasLoaded ()
	{
		//hide labels on level load
		for (int i = 0; i < labels.Length; i++) {
			HideMessage(i);
		}
		// Stops fade-outs that would otherwise act on labels that have just been reset.
		StopAllCoroutines();
	}
	
	//usage: TextGUI.instance.ShowMessage("warning_text", TextGUI.Colors.Purple); //translation key, color
	//usage: TextGUI.instance.ShowMessage("warning_text", TextGUI.Colors.Purple, new object[]{10}); //translation key, color, extra constructor values e.g. %s of the translation
	public void ShowMessage(string key = "gui_warning_defaulterror", TextGUI.Colors color = TextGUI.Colors.Red, object[] data = null)
	{
		//increment the cursor to the next label
		cursor++;
		
		//revert to start if we're past the end
		if(cursor >= labels.Length)cursor = 0;
		
		//set the label text
		labels[cursor].localize.key = key;
		labels[cursor].Localize();
		if(data != null) {
			// The data is formatted into the localized text, so Localize has to run first.
			labels[cursor].text = string.Format(labels [cursor].text, data);
		}
		
		//set the color
		labels[cursor].color = colors[(int)color];
		
		//show 'em and reset tweens
		labels[cursor].gameObject.SetActive(true);
		// Last sibling places the newest message at the end of the grid order.
		labels[cursor].transform.SetAsLastSibling();
		labels[cursor].transform.localPosition = Vector3.zero;
		alphaTweeners[cursor].PlayForward();
		scaleTweeners[cursor].PlayForward();
		grid.Reposition();
		if (fadeOuts[cursor] != null) StopCoroutine(fadeOuts[cursor]);
		fadeOuts[cursor] = MessageFadeOut(cursor);
		StartCoroutine(fadeOuts[cursor]);
	}
	
	void HideMessage(int i)
	{
		// Playing forward and then resetting leaves each tween at its start with no animation
		// running.
		alphaTweeners[i].PlayForward();
		scaleTweeners[i].PlayForward();
		alphaTweeners[i].ResetToBeginning();
		scaleTweeners[i].ResetToBeginning();
		labels[i].gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Shows a message for 2 s, then fades it over 0.33 s. A label pushed above y 200 by newer
	/// messages is hidden at once.
	/// </summary>
	IEnumerator MessageFadeOut(int i)
	{
		//keep time
		float endTime = Time.time + 2;
		//stagger fadeout using singular tween
		while(Time.time < endTime)
		{
			//if tweener is past it's destination trigger other tween to cancel this tween
			if(labels[i].transform.localPosition.y > 200) {
				HideMessage(i);
				yield break;
			}
			yield return null;
		}
		
		//trigger alpha and scale tweens
		alphaTweeners[i].PlayReverse();
		scaleTweeners[i].PlayReverse();
		
		//repeat process
		endTime = Time.time + 0.33f;
		while(Time.time < endTime)
		{
			//if tweener is past it's destination trigger other tween to cancel this tween
			if(labels[i].transform.localPosition.y > 200) {
				HideMessage(i);
				yield break;
			}
			yield return null;
		}
		
		//disable label
		labels [i].gameObject.SetActive(false);
	}
}
