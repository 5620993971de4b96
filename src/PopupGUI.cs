/*
 * Drives one modal popup that holds three panels: a resource or time shortage offer, the sound
 * settings, and a character confirmation dialog. Each public Show method sets its panel's labels
 * from localization keys, calls ShowPopup, and stores the confirm and cancel callbacks for the
 * buttons. ShowPopup activates only the requested panel plus the fade and plays the scale and
 * alpha tweens forward. Confirm and Cancel act only once the alpha tween has reached 1; they run
 * and clear their callback, then reverse the tweens. When the scale tween reports zero, every
 * panel is deactivated.
 */
using UnityEngine;
using System.Collections;

#pragma warning disable 649

public class PopupGUI : MonoBehaviour
{
	/// <summary>
	/// Parameterless callback type used for the confirm and cancel actions that the Show methods
	/// receive.
	/// </summary>
	public delegate void EventHandler();
	
	//instance
	public static PopupGUI instance;
	
	//functions
	EventHandler onConfirm;
	/// <summary>
	/// Set by the most recent Show call. Confirm clears onConfirm after running it, and Cancel
	/// clears onCancel after running it.
	/// </summary>
	EventHandler onCancel;
	
	//GUI elements
	[SerializeField] TweenScale popupScaleTweener;
	/// <summary>
	/// Confirm and Cancel ignore input until this tween's value reaches 1, which blocks taps while
	/// the popup is still opening.
	/// </summary>
	[SerializeField] TweenAlpha popupAlphaTweener;
	[SerializeField] TweenAlpha fadeAlphaTweener;
	[SerializeField] GameObject fadeGameObject;
	
	//Resource shortage elements
	[SerializeField] GameObject resourceShortageGameObject;
	/// <summary>
	/// These arrays and missingResourcesGrid are passed to GUIManager.BuildResourceList to show the
	/// missing amounts.
	/// </summary>
	[SerializeField] UI2DSprite[] missingResourcesIcons;
	[SerializeField] UILabel[] missingResourcesLabels;
	/// <summary>
	/// The active state of this grid's parent marks the layout: it is shown for the resource
	/// variants and hidden for the time and shop-transition variants.
	/// </summary>
	[SerializeField] UIGrid missingResourcesGrid;
	[SerializeField] UILabel buyButtonLabel;
	[SerializeField] UILabel resourceShortageDescriptionLabel;
	[SerializeField] UILabel resourceShortageTitleLabel;
	
	//Settings elements
	[SerializeField] GameObject settingsGameObject;
	/// <summary>
	/// SetButtonState swaps this sprite between onSprite and offSprite.
	/// </summary>
	[SerializeField] UI2DSprite sfxButtonSprite;
	[SerializeField] UI2DSprite musicButtonSprite;
	[SerializeField] UILabel  sfxButtonLabel;
	[SerializeField] UILabel  musicButtonLabel;
	[SerializeField] Sprite offSprite;
	[SerializeField] Sprite onSprite;
	
	//Character elements
	[SerializeField] GameObject characterConfirmGameObject;
	/// <summary>
	/// Index 0 is drawn for the return-to-town confirmation and index 1 for the defense
	/// confirmation, so the array needs at least two entries.
	/// </summary>
	[SerializeField] Sprite[] characters;
	[SerializeField] UILabel characterConfirmConfirmLabel;
	[SerializeField] UILabel characterConfirmCancelLabel;
	[SerializeField] UILabel characterConfirmDescriptionLabel;
	[SerializeField] UI2DSprite characterConfirmCharacterSprite;
		
	/// <summary>
	/// The popup starts fully closed, whatever the scene saved as active.
	/// </summary>
	void Awake()
	{
		instance = this;
		HidePopupInstant();
	}
	
	// Use this for initialization
	void Start ()
	{
		InitializeSettings();
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// The sfx and music labels keep the on/off key that SetButtonState assigned, so after a
	/// language change they only need to be re-localized.
	/// </summary>
	void OnLocalize()
	{
		//do the settings language tweaks again
		sfxButtonLabel.Localize();
		musicButtonLabel.Localize();
	}
	
	/// <summary>
	/// Localization replaces the label text with the translated template, so string.Format must run
	/// after Localize(). Placeholder {0} receives the price and {1} receives the gem label. The
	/// description sits at y 42, which leaves room for the visible resource grid.
	/// </summary>
	public void ShowResourceShortage(int buyPrice = 1, int[] missingResources = null, EventHandler confirmFunc = null, EventHandler cancelFunc = null)
	{
		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, true);
		
		resourceShortageTitleLabel.localize.key = "gui_resourceshortage_title_res";
		resourceShortageTitleLabel.Localize();
		
		resourceShortageDescriptionLabel.localize.key = "gui_resourceshortage_description_res";
		resourceShortageDescriptionLabel.Localize();
		resourceShortageDescriptionLabel.text = string.Format(resourceShortageDescriptionLabel.text, buyPrice, GUIManager.BuildGemLabel(buyPrice));
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0, 42, 0);
		
		buyButtonLabel.localize.key = "gui_resourceshortage_button_buy";
		buyButtonLabel.Localize();
		// {0} is the gem icon and {1} is the price, so a price of 5 fills in the icon followed by
		// 5.
		buyButtonLabel.text = string.Format(buyButtonLabel.text, GUIManager.resourcesIcons[ResourceType.Gem], buyPrice);
		
		// ShowPopup does not touch the callbacks, so assigning them after it is equivalent to
		// assigning them before.
		ShowPopup (resourceShortageGameObject);
		onCancel = cancelFunc;
		onConfirm = confirmFunc;
		
		//build actual resource list
		GUIManager.BuildResourceList(missingResources, missingResourcesIcons, missingResourcesLabels, missingResourcesGrid);
	}
	
	/// <summary>
	/// True while the shortage panel is active with the grid hidden. That layout comes from
	/// ShowTimeShortage or the shop transition, not from the resource variants.
	/// </summary>
	public bool finishNowIsPending {
		get {
			return resourceShortageGameObject.activeInHierarchy && !missingResourcesGrid.transform.parent.gameObject.activeInHierarchy;
		}
	}
	
	/// <summary>
	/// With the grid hidden, the description moves down to y 22. prevProduction selects an
	/// alternative description key.
	/// </summary>
	public void ShowTimeShortage(int buyPrice = 1, EventHandler confirmFunc = null, EventHandler cancelFunc = null, bool prevProduction = false)
	{
		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, false);
		
		resourceShortageTitleLabel.localize.key = "gui_resourceshortage_title_time";
		resourceShortageTitleLabel.Localize();
		
		resourceShortageDescriptionLabel.localize.key = prevProduction ? "gui_resourceshortage_description_prevtime" : "gui_resourceshortage_description_time";
		resourceShortageDescriptionLabel.Localize();
		resourceShortageDescriptionLabel.text = string.Format(resourceShortageDescriptionLabel.text, buyPrice, GUIManager.BuildGemLabel(buyPrice));
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0, 22, 0);
		
		buyButtonLabel.localize.key = "gui_resourceshortage_button_finish";
		buyButtonLabel.Localize();
		buyButtonLabel.text = string.Format(buyButtonLabel.text, GUIManager.resourcesIcons[ResourceType.Gem], buyPrice);
		
		ShowPopup (resourceShortageGameObject);
		onCancel = cancelFunc;
		onConfirm = confirmFunc;
	}
	
	/// <summary>
	/// Same layout as ShowResourceShortage, but with a description key that covers both a resource
	/// and a time shortfall. The button keeps the buy key.
	/// </summary>
	public void ShowResourceAndTimeShortage(int buyPrice = 1, int[] missingResources = null, EventHandler confirmFunc = null, EventHandler cancelFunc = null)
	{
		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, true);
		
		resourceShortageTitleLabel.localize.key = "gui_resourceshortage_title_res";
		resourceShortageTitleLabel.Localize();
		
		resourceShortageDescriptionLabel.localize.key = "gui_resourceshortage_description_resandtime";
		resourceShortageDescriptionLabel.Localize();
		resourceShortageDescriptionLabel.text = string.Format(resourceShortageDescriptionLabel.text, buyPrice, GUIManager.BuildGemLabel(buyPrice));
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0, 42, 0);
		
		buyButtonLabel.localize.key = "gui_resourceshortage_button_buy";
		buyButtonLabel.Localize();
		buyButtonLabel.text = string.Format(buyButtonLabel.text, GUIManager.resourcesIcons[ResourceType.Gem], buyPrice);
		
		ShowPopup (resourceShortageGameObject);
		onCancel = cancelFunc;
		onConfirm = confirmFunc;
		
		//build actual resource list
		GUIManager.BuildResourceList(missingResources, missingResourcesIcons, missingResourcesLabels, missingResourcesGrid);
	}

	/// <summary>
	/// Reuses the shortage panel for a bank transition after a 0.2 second delay. Cancel only closes
	/// the popup, and Confirm opens GUIManager's bank menu.
	/// </summary>
	public void ShowShopTransition()
	{
		StartCoroutine(ShowShopTransitionRoutine());
	}
	
	IEnumerator ShowShopTransitionRoutine()
	{
		yield return new WaitForSeconds(.2f);
		
		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, false);
		
		resourceShortageTitleLabel.localize.key = "gui_banktransition_title";
		resourceShortageTitleLabel.Localize();
		
		resourceShortageDescriptionLabel.localize.key = "gui_banktransition_description";
		resourceShortageDescriptionLabel.Localize();
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0, 22, 0);
		
		buyButtonLabel.localize.key = "gui_banktransition_button";
		buyButtonLabel.Localize();
		
		ShowPopup (resourceShortageGameObject);
		onCancel = null;
		onConfirm = GUIManager.instance.ShowBankMenu;
	}
	
	/// <summary>
	/// Missing preferences get defaults: the first known language, and SFX and Music set to 1. The
	/// stored ints map 1 to on and anything else to off. SoundManager is initialized before the
	/// buttons are drawn to match.
	/// </summary>
	void InitializeSettings()
	{
		if(!PlayerPrefs.HasKey("Language")) {
			Localization.language = Localization.knownLanguages[0];
		}
		
		//playerprefs keys are missing? Add 'em
		if(!PlayerPrefs.HasKey("SFX")) {
			PlayerPrefs.SetInt("SFX",1);
		}
		if(!PlayerPrefs.HasKey("Music")) {
			PlayerPrefs.SetInt("Music",1);
		}
		
		//check current settings ... true = 1, false = 0
		bool sfxState = PlayerPrefs.GetInt ("SFX")==1;
		bool musicState = PlayerPrefs.GetInt ("Music")==1;
		
		//but 1st let's init the sound manager
		SoundManager.SetSFX (sfxState);
		SoundManager.SetMusic(musicState);
		
		//change GUI elements
		SetButtonState(ref sfxButtonLabel, ref sfxButtonSprite, sfxState);
		SetButtonState(ref musicButtonLabel, ref musicButtonSprite, musicState);
	}
	
	/// <summary>
	/// Both callbacks are cleared, so the buttons in this panel only close the popup.
	/// </summary>
	public void ShowSettings()
	{
		ShowPopup (settingsGameObject);
		onCancel = onConfirm = null;
	}
	
	/// <summary>
	/// SoundManager returns the new state. PlayerPrefs.Save writes it immediately rather than
	/// waiting for the application to quit.
	/// </summary>
	public void ToggleSFX()
	{
		bool sfxState = SoundManager.ToggleSFX();
		//save state in playerprefs
		PlayerPrefs.SetInt ("SFX", sfxState?1:0);
		PlayerPrefs.Save();
		
		SetButtonState(ref sfxButtonLabel, ref sfxButtonSprite, sfxState);
	}
	
	public void ToggleMusic()
	{
		bool musicState = SoundManager.ToggleMusic ();
		//save state in playerprefs
		PlayerPrefs.SetInt ("Music", musicState?1:0);
		PlayerPrefs.Save();
		
		SetButtonState(ref musicButtonLabel, ref musicButtonSprite, musicState);
	}
	
	void SetButtonState(ref UILabel buttonLabel, ref UI2DSprite buttonSprite, bool enabled)
	{
		//call translation, change text
		buttonLabel.localize.key = enabled ? "gui_settings_on" : "gui_settings_off";
		buttonLabel.Localize();
		
		//switch button image
		buttonSprite.sprite2D = enabled ? onSprite : offSprite;
	}
	
	/// <summary>
	/// The parameters shadow the fields, so the callbacks are stored through this.
	/// </summary>
	public void ShowReturnToTownConfirm (EventHandler onConfirm, EventHandler onCancel = null)
	{
		characterConfirmConfirmLabel.localize.key = "gui_townreturnconfirm_confirm";
		characterConfirmConfirmLabel.Localize();
		
		characterConfirmCancelLabel.localize.key = "gui_townreturnconfirm_cancel";
		characterConfirmCancelLabel.Localize();
		
		characterConfirmDescriptionLabel.localize.key = "gui_townreturnconfirm_description";
		characterConfirmDescriptionLabel.Localize();
		
		characterConfirmCharacterSprite.sprite2D = characters[0];
		// Bounds extents are half the sprite's size in world units, so a sprite 2 units wide
		// (extent 1) becomes 175 pixels wide.
		characterConfirmCharacterSprite.width = (int)(characters [0].bounds.extents.x * 175f);
		characterConfirmCharacterSprite.height = (int)(characters [0].bounds.extents.y * 175f);
		
		Vector3 charatcerPos = characterConfirmCharacterSprite.cachedTransform.localPosition;
		// The return-to-town character sits at x 80, while the defense character sits at x -50.
		charatcerPos.x = 80;
		characterConfirmCharacterSprite.cachedTransform.localPosition = charatcerPos;
		
		ShowPopup(characterConfirmGameObject);
		this.onConfirm = onConfirm;
		this.onCancel = onCancel;
	}
	
	public void ShowDefenseConfirm (EventHandler onConfirm, EventHandler onCancel = null)
	{
		characterConfirmConfirmLabel.localize.key = "gui_towndefense_confirm";
		characterConfirmConfirmLabel.Localize();
		
		characterConfirmCancelLabel.localize.key = "gui_towndefense_cancel";
		characterConfirmCancelLabel.Localize();
		
		characterConfirmDescriptionLabel.localize.key = "gui_towndefense_description";
		characterConfirmDescriptionLabel.Localize();
		
		characterConfirmCharacterSprite.sprite2D = characters[1];
		characterConfirmCharacterSprite.width = (int)(characters [1].bounds.extents.x * 175f);
		characterConfirmCharacterSprite.height = (int)(characters [1].bounds.extents.y * 175f);
		
		Vector3 charatcerPos = characterConfirmCharacterSprite.cachedTransform.localPosition;
		charatcerPos.x = -50;
		characterConfirmCharacterSprite.cachedTransform.localPosition = charatcerPos;
		
		ShowPopup(characterConfirmGameObject);
		this.onConfirm = onConfirm;
		this.onCancel = onCancel;
	}
	
	/// <summary>
	/// Panels are compared by reference, so any object other than the three known panels leaves all
	/// three inactive and shows only the fade.
	/// </summary>
	void ShowPopup(GameObject popupGameObject)
	{
		//show only the requested popup (and fade)
		NGUITools.SetActive(resourceShortageGameObject, resourceShortageGameObject == popupGameObject);
		NGUITools.SetActive(settingsGameObject, settingsGameObject == popupGameObject);
		NGUITools.SetActive(characterConfirmGameObject, characterConfirmGameObject == popupGameObject);
		NGUITools.SetActive(fadeGameObject,true);
		
		popupScaleTweener.PlayForward();
		popupAlphaTweener.PlayForward();
		fadeAlphaTweener.PlayForward();
	}
	
	/// <summary>
	/// Only the tweens are reversed here. The panels stay active until the scale tween reports 0
	/// and PopupScaleTweenerCallback deactivates them.
	/// </summary>
	public void HidePopup()
	{
		popupScaleTweener.PlayReverse();
		popupAlphaTweener.PlayReverse();
		fadeAlphaTweener.PlayReverse();
	}
	
	void HidePopupInstant()
	{
		NGUITools.SetActive(resourceShortageGameObject,false);
		NGUITools.SetActive(settingsGameObject,false);
		NGUITools.SetActive(characterConfirmGameObject,false);
		NGUITools.SetActive(fadeGameObject,false);
	}
	
	//triggered by tween scale event
	public void PopupScaleTweenerCallback(float value)
	{
		//if the value returned is 0, the tweener should consider the con complete (== popup closed)
		if(value <= 0)
		{
			//slow but sure way to close popups
			HidePopupInstant();
		}
	}
	
	//the functions for the buttons
	
	public void Confirm()
	{
		//don't execute while the popup isn't fully shown
		if(popupAlphaTweener.value < 1)return;
			
		// The callback is cleared after it runs, so a second tap cannot repeat it. The popup
		// closes whether or not a callback was set.
		if(onConfirm != null) {
			onConfirm();
			onConfirm = null;
		}
		HidePopup();
	}
	
	public void Cancel()
	{
		//don't execute while the popup isn't fully shown
		if(popupAlphaTweener.value < 1)return;
		
		// onConfirm stays set here, but the next Show call overwrites it.
		if(onCancel != null) {
			onCancel();
			onCancel = null;
		}
		HidePopup();
	}
}
