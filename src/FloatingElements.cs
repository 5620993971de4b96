/*
 * Keeps a GUI element pinned to a world Transform every LateUpdate, and defines a small container
 * grouping elements made from one prefab. The mode chooses which positioning method the updateFunc
 * delegate points at, and Awake starts every element in world space. Subclasses override those
 * methods to change placement or scaling.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloatingElement : MonoBehaviour
{
	public delegate void EventHandler();
	protected Vector3 pos;
	protected Vector3 offset = Vector3.zero;
	protected Transform target;
	protected FloatingElementMode mode;
	public EventHandler updateFunc;

	protected virtual void Awake()
	{
		SetMode( FloatingElementMode.WorldSpace );
	}

	public virtual void SetTarget( Transform target )
	{
		this.target = target;
		offset = Vector3.zero;
	}

	public virtual void SetTarget( Transform target, Vector3 offset )
	{
		this.target = target;
		this.offset = offset;
	}

	public void SetMode( FloatingElementMode mode )
	{
		this.mode = mode;

		switch( mode )
		{
		case FloatingElementMode.WorldSpace:
			updateFunc = WorldSpaceUpdate;
			break;
		case FloatingElementMode.ScreenSpace:
			updateFunc = ScreenSpaceUpdate;
			break;
		}
	}

	/// <summary>
	/// LateUpdate runs after all Update calls, so the element follows the target's final position
	/// for the frame. A mode outside the two cases leaves the previous delegate in place.
	/// </summary>
	void LateUpdate()
	{
		updateFunc();
	}
	
	protected virtual void WorldSpaceUpdate()
	{
		// Scale grows from 0.5 at scaleFactor 0 to 1 at scaleFactor 1. For example, 0.5 gives
		// 0.75, and Mathf.Lerp clamps values outside 0 to 1.
		transform.localScale = Vector3.one * Mathf.Lerp(.5f, 1 , GameCamera.scaleFactor);
		if( target != null )
		{
			// The point 2 units above the target, plus the offset, goes to main-camera viewport
			// coordinates and then into GUI-camera world space. Z is zeroed to keep the element on
			// the UI plane.
			pos = Camera.main.WorldToViewportPoint ( target.position + Vector3.up * 2 + offset );
			pos = GUIManager.guiCamera.ViewportToWorldPoint( pos );
			pos.z = 0f;
			transform.position = pos;
		}
	}

	protected virtual void ScreenSpaceUpdate()
	{
		transform.localScale = Vector3.one;
		if( target != null )
		{
			// In screen space the target is already in GUI space, so its position is copied
			// directly with z set to -1.
			pos = target.position + offset;
			pos.z = -1f;
			transform.position = pos;
		}
	}
}

public class FloatingGroup
{
	public Transform prefab;
	public List<FloatingElement> list = new List<FloatingElement>();
	/// <summary>
	/// Maps each owning object to the element currently bound to it.
	/// </summary>
	public Dictionary<MonoBehaviour, FloatingElement> binds = new Dictionary<MonoBehaviour, FloatingElement>();

	public FloatingGroup( Transform prefab )
	{
		this.prefab = prefab;
	}
}
