/*
 * A progress bar over a building. The caller supplies two functions that read the current and
 * finishing values from the building's data. The finish value is read once in SetBuilding, while
 * Update polls the current value every frame to set the slider and a time label. Hide clears the
 * progress function, which stops those updates, and fades the bar out. The tween callback raises
 * onDeactivate once alpha is at or below 0.1.
 */
using UnityEngine;

[RequireComponent (
	typeof( TweenAlpha ),
	typeof( UISlider )
	)]
public class FloatingProgress : FloatingElement
{
	[SerializeField]
	UILabel label;
	[SerializeField]
	UI2DSprite icon;
	UISlider slider;
	CityBuilding building;
	TweenAlpha alphaTweener;
	float finishTime;
	public EventHandler onDeactivate;
	ProgressEventHandler getProgressFunc;
	ProgressEventHandler getFinishFunc;
	[SerializeField]
	Color[] colors;

	public delegate void EventHandler( MonoBehaviour monoBehaviour );
	public delegate float ProgressEventHandler( PBuilding b );

	protected override void Awake ()
	{
		base.Awake();
		slider = GetComponent<UISlider>();
		alphaTweener=GetComponent<TweenAlpha>();

	}

	public void SetBuilding( CityBuilding building , ProgressEventHandler getProgressFunc , ProgressEventHandler getFinishFunc)
	{
		// A null building hides the bar instead of binding it.
		if( building == null )
		{
			Hide();
			return;
		}

		this.building = building;
		this.getProgressFunc = getProgressFunc;
		this.getFinishFunc = getFinishFunc;

		NGUITools.SetActive( icon.gameObject, false );
		finishTime = this.getFinishFunc( building.pData );
		alphaTweener.PlayForward();
	}

	public void Set( Sprite icon, int colorIndex = 0 )
	{
		// The colorIndex value indexes the serialized colors array.
		slider.foregroundWidget.color = colors[colorIndex];
		this.icon.sprite2D = icon;
		// The icon height keeps the sprite's aspect ratio. For example, width 64 with extents 1 by
		// 0.5 gives a height of 32.
		this.icon.height = (int)(this.icon.width * ( icon.bounds.extents.y / icon.bounds.extents.x ));

		NGUITools.SetActive( this.icon.gameObject, true );
	}

	void OnLocalize()
	{
		Refresh ();
	}
	
	public void Hide()
	{
		getProgressFunc = null;
		alphaTweener.PlayReverse();
	}
	
	public void Refresh()
	{
		if( getProgressFunc == null || building == null || building.pData == null )
		{
			return;
		}

		float t = getProgressFunc( building.pData );
		// For example, t 30 with finishTime 120 gives 0.25, and the ratio is kept between 0.01 and
		// 1.
		slider.value = Mathf.Clamp( t / finishTime , 0.01f , 1f );
		label.text = GUIManager.BuildTimeLeftLabel( t , finishTime  );
	}

	void Update()
	{
		Refresh();
	}
	
	public void TweenerCallback()
	{
		if(alphaTweener.value <= 0.1 )
		{
			if(onDeactivate != null)
				onDeactivate(building);
			
		}
	}
}
