/*
 * Controls a scroll-style panel over a fade panel, with prev, next, close and return buttons whose
 * handlers forward to callbacks given to Show. Show activates the panels and the requested
 * buttons, replaces all four callbacks, and plays the opening animations only if the panel was
 * hidden. HideSmooth hides the scroll at once and fades out the backdrop, which is disabled after
 * half a second.
 */
using UnityEngine;
using System.Collections;

#pragma warning disable 649

public class ScrollMenu : MonoBehaviour
{
	public delegate void EventHandler();
	
	//instance
	public static ScrollMenu instance;
	
	//GUI elements
	[SerializeField] UIButton prevButton;
	[SerializeField] UIButton nextButton;
	[SerializeField] UIButton closeButton;
	[SerializeField] UIButton returnButton;
	[SerializeField] UIPanel scrollPanel;
	[SerializeField] UIPanel fadePanel;
	
	[SerializeField] public UILabel titleLabel;
	string titleFormat;
	
	//callbacks for buttons
	public EventHandler onPrevButton;
	public EventHandler onNextButton;
	public EventHandler onCloseButton;
	public EventHandler onReturnButton;
	
	//awake
	void Awake () {
		//singleton
		instance = this;
		// Plays the opening animation at three times its authored speed.
		scrollPanel.animation["ScrollOpen"].speed = 3.0f;
		
		//full hide
		HideInstant();
	}
	
	// Use this for initialization
	void Start ()
	{
		HideInstant();
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public bool ScrollMenuIsEnabled()
	{
		return scrollPanel.cachedGameObject.activeInHierarchy;
	}
	
	/// <summary>
	/// All four callbacks are replaced, so any that are omitted become null and their buttons only
	/// run their default behavior.
	/// </summary>
	public void Show(bool showPrevNextButtons, bool showCloseButton, bool showReturnButton, bool showTitle, EventHandler prevFunc = null, EventHandler nextFunc = null, EventHandler closeFunc = null, EventHandler returnFunc = null)
	{	
		//will only play animations of the scrollmenu is initial enable
		bool playScrollAnimations = !ScrollMenuIsEnabled(); 
		
		//setup initial states
		NGUITools.SetActive(scrollPanel.gameObject,true);
		NGUITools.SetActive(fadePanel.gameObject,true);
		
		NGUITools.SetActive(prevButton.gameObject,showPrevNextButtons);
		NGUITools.SetActive(nextButton.gameObject,showPrevNextButtons);
		NGUITools.SetActive(closeButton.gameObject,showCloseButton);
		NGUITools.SetActive(returnButton.gameObject,showReturnButton);
		NGUITools.SetActive(titleLabel.parent.gameObject,showTitle);
		
		//set custom button functions
		onPrevButton = prevFunc;
		onNextButton = nextFunc;
		onCloseButton = closeFunc;
		onReturnButton = returnFunc;
		
		//do we need to trigger some animations?
		if(playScrollAnimations)
		{
			scrollPanel.animation.Play();
			fadePanel.animation.PlayForward("FadeOut");
			// Cancels a pending DisableFadeoutPanel from an earlier HideSmooth. Otherwise,
			// reopening within 0.5 seconds would have the fade panel switched off under the open
			// menu.
			StopCoroutine("DisableFadeoutPanel");
		}
	}
	
	public void HideSmooth()
	{
		NGUITools.SetActive(scrollPanel.gameObject,false);
		fadePanel.animation.PlayBackward("FadeOut");
		StartCoroutine("DisableFadeoutPanel");
	}
	
	public void HideInstant()
	{
		NGUITools.SetActive(scrollPanel.gameObject,false);
		NGUITools.SetActive(fadePanel.gameObject,false);
	}
	
	IEnumerator DisableFadeoutPanel()
	{
		yield return new WaitForSeconds(.5f);
		NGUITools.SetActive(fadePanel.gameObject,false);
	}
	
	public void ShowPrevNext(bool showPrev, bool showNext)
	{
		NGUITools.SetActive(prevButton.gameObject,showPrev);
		NGUITools.SetActive(nextButton.gameObject,showNext);
	}
	
	public void ShowPrevNext(bool showPrevNext)
	{
		NGUITools.SetActive(prevButton.gameObject,showPrevNext);
		NGUITools.SetActive(nextButton.gameObject,showPrevNext);
	}
	
	/// <summary>
	/// The current text acts as the format template and is overwritten, so the placeholder is
	/// consumed and a second call formats the already filled text.
	/// </summary>
	public void AddTitleData(object arg)
	{
		titleLabel.text = string.Format(titleLabel.text, arg);
	}
	
	//the functions for the buttons
	
	public void PrevButton()
	{
		if(onPrevButton != null) {
			onPrevButton();
		}
	}
	
	public void NextButton()
	{
		if(onNextButton != null) {
			onNextButton();
		}
	}
	
	public void ReturnButton()
	{
		if(onReturnButton != null) {
			onReturnButton();
		}
	}
	
	/// <summary>
	/// Only the close button also hides the menu after its callback runs; the other buttons just
	/// forward to their callback.
	/// </summary>
	public void CloseButton()
	{
		if(onCloseButton != null) {
			onCloseButton();
		}
		HideSmooth();
	}
}
