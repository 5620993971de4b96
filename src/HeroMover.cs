/*
 * Moves the hero to the pressed point. In LateUpdate, while control is released, the left button
 * is held, at most one touch is active and no UI is hovered, a ray against moveClickMask gives the
 * destination. BlockControl suspends this until the button is next released.
 */
using UnityEngine;
using System.Collections;

public class HeroMover : MonoBehaviour
{
	public static HeroMover instance;
	public Hero hero;
	private Ray ray;
	private RaycastHit hit;
	private GameCamera gameCamera;
	private Vector2 prevPos = Vector2.zero;
	private bool instantPath = false;
	private static bool controlReleased = false;

	void Awake()
	{
		instance = this;
		gameCamera = Static.instance.MainCamera;

		HeroMover.controlReleased = true;
	}

	void Start()
	{
		gameCamera.Focus(hero.transform);
		gameCamera.SkipLerp();
	}
	
	void OnDestroy()
	{
		instance = null;
	}

	void LateUpdate()
	{
		if (!hero.enabled)
		{
			return;
		}
		if (HeroMover.controlReleased && Input.GetMouseButton(0) && Input.touchCount <= 1 && !UICamera.hoveredObject)
		{
			// A pointer jump of more than about 14 pixels since the previous press frame (squared
			// distance over 200) requests an instant path.
			instantPath = ((prevPos - (Vector2)Input.mousePosition).sqrMagnitude > 200);
			prevPos = Input.mousePosition;
			ray = camera.ScreenPointToRay(Input.mousePosition);
			if (Physics.Raycast(ray, out hit, 500f, (int)LayersManager.moveClickMask))
			{
				hero.MoveToPoint(hit.point, instantPath);
			}
		}
	}

	public static void BlockControl()
	{
		HeroMover.controlReleased = false;
		// This needs a live instance: the coroutine runs on it and waits for a button-up.
		instance.StartCoroutine(instance.CatchControlReleaseRoutine());
	}

	private IEnumerator CatchControlReleaseRoutine()
	{
		while (!Input.GetMouseButtonUp(0))
		{
			yield return null;
		}
		HeroMover.controlReleased = true;
	}
}
