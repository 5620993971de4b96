using UnityEngine;

/// <summary>
/// Base of the scroll-menu windows. The toggle shows the window: value true means open.
/// </summary>
public class Window : MonoBehaviour
{
	public delegate void EventHandler();

	// The windows act on the building selected in the GUI.
	public static CityBuilding currentBuilding
	{
		get { return GUIManager.instance.currentBuilding; }
	}

	[SerializeField]
	public UIToggle toggle;

	public virtual void Show()
	{
		// Opened first, so RefreshLabels sees the window as open.
		toggle.value=true;
		RefreshLabels();
	}

	public virtual void Hide()
	{
		toggle.value=false;
	}

	public virtual void RefreshLabels()
	{
	}
}
