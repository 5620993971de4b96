/*
 * A floating confirm and cancel menu for a pending construction; each button forwards to the
 * GUIManager singleton.
 */
using UnityEngine;

public class FloatingConstructionMenu : FloatingElement
{
	public UI2DSprite yButton;

	public void Confirm()
	{
		GUIManager.instance.ConfirmConstruction();
	}

	public void Cancel()
	{
		GUIManager.instance.CancelConstruction();
	}
}
