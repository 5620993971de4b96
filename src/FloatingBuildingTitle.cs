/*
 * Shows a building's localized name and level as a floating label whose visibility is driven by
 * the attached alpha tween. SetBuilding stores the building, fades the label in and fills the
 * text. Hide plays the fade backward, and the tween's callback raises onDeactivate with the
 * building once alpha has reached zero.
 */
using UnityEngine;

[RequireComponent (
	typeof( TweenAlpha ),
	typeof( UIPanel )
	)]
public class FloatingBuildingTitle : FloatingElement
{
	[SerializeField]
	UILabel titleLabel;
	[SerializeField]
	UILabel levelLabel;
	UIPanel panel;
	CityBuilding building;
	TweenAlpha alphaTweener;
	
	public EventHandler onDeactivate;
	public delegate void EventHandler(MonoBehaviour monoBehaviour);
	
	protected override void Awake ()
	{
		base.Awake ();
		
		panel = GetComponent<UIPanel>();
		alphaTweener=GetComponent<TweenAlpha>();
		
	}

	void OnEnable()
	{
		// Playing forward and then resetting restarts the fade-in from its first frame each time
		// the object is enabled, instead of resuming from wherever the last fade stopped.
		alphaTweener.PlayForward();
		alphaTweener.ResetToBeginning();
		
	}
	
	public void SetBuilding(CityBuilding b)
	{
		building = b;
		alphaTweener.PlayForward();
		Refresh();
	}
	
	void OnLocalize()
	{
		Refresh ();
	}

	public void Hide()
	{
		alphaTweener.PlayReverse();
	}

	public void Refresh()
	{
		titleLabel.text = Localization.Get( (ID)building.pData.id + "_name" );
		titleLabel.text = titleLabel.text.ToUpper();
		levelLabel.Localize ();
		NGUITools.SetActive(levelLabel.gameObject, building.pData.level > 0 );
		// The label's current text serves as the format string, with the level as argument 0. A
		// level of 0 hides the label on the line above.
		levelLabel.text = string.Format ( levelLabel.text , building.pData.level );
	}
	
	public void TweenerCallback()
	{
		// The tween calls this while it runs, so the owner is notified only when alpha has reached
		// zero, which is the end of a Hide fade.
		if(alphaTweener.value <= 0f)
		{
			if(onDeactivate != null)
				onDeactivate(building);

		}
	}
}
