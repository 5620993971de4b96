/*
 * Plays a cloud cover animation through the static inst, which Awake assigns before hiding the
 * object. AnimClose shows the object and plays the closing clip, and AnimOpen plays the opening
 * clip; both ignore calls while a clip is running. A delayed EndEvent clears isPlaying and calls
 * OnAnimEnd. It hides the object only after an open, because only AnimOpen sets isIntermStep.
 */
using UnityEngine;
using System.Collections;

public class CloudsTransition : MonoBehaviour
{
	public delegate void AnimEndHandler();

	public static CloudsTransition inst;
	public static AnimEndHandler OnAnimEnd;
	public Animation animOpen;
	public Animation animClose;

	[HideInInspector] public bool isPlaying = false;
	[HideInInspector] public bool isIntermStep = false;

	void Awake()
	{
		inst = this;

		inst.gameObject.SetActive(false);
	}

	void Update()
	{
		
	}

	public static void AnimOpen(bool zoomInFlag = true)
	{
		if (inst.isPlaying)
		{
			return;
		}
		inst.animOpen.gameObject.SetActive(true);
		inst.animClose.gameObject.SetActive(false);

		inst.animOpen.Play();

		inst.isPlaying = true;
		inst.Invoke("EndEvent", 1.2f);
		inst.isIntermStep = true;

		inst.StartCoroutine(zoomIn(zoomInFlag, true));
	}

	/// <summary>
	/// With fromMinMax, zoom first jumps to 18 or 1 and after 0.6 s is set to 0.5 or 9. Without it,
	/// the target is set after one frame. zoomInFlag picks the first of each pair.
	/// </summary>
	public static IEnumerator zoomIn(bool zoomInFlag = false, bool fromMinMax = false)
	{
		if (fromMinMax)
		{
			if (zoomInFlag)
			{
				GameCamera.SetZoom(18f);
			}
			else
			{
				GameCamera.SetZoom(1f);
			}
			yield return new WaitForSeconds(0.6f);
		}
		else
		{
			yield return 0;
		}

		if (zoomInFlag)
		{
			GameCamera.zoom = 0.5f;
		}
		else
		{
			GameCamera.zoom = 9f;
		}
	}

	public static void AnimClose(bool zoomInFlag = false)
	{
		if (inst.isPlaying)
		{
			return;
		}
		inst.gameObject.SetActive(true);
		inst.animOpen.gameObject.SetActive(false);
		inst.animClose.gameObject.SetActive(true);

		inst.animClose.Play();

		inst.isPlaying = true;
		inst.Invoke("EndEvent", 2.0f);
		inst.isIntermStep = false;

		inst.StartCoroutine(zoomIn(zoomInFlag, false));
	}

	public void EndEvent()
	{
		if (OnAnimEnd != null)
		{
			OnAnimEnd();
		}
		isPlaying = false;

		if (isIntermStep)
		{
			inst.gameObject.SetActive(false);
		}
	}
}
