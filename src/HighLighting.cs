/*
 * Keeps one shared highlight sprite: setRegion builds it from prefab data once or reactivates it,
 * then moves and sizes it, and turnOff hides it and clears the tap callback.
 */
using System;
using UnityEngine;

public class HighLighting : MonoBehaviour
{
	public delegate void OnClickHandler();
	const float MULTIPLIER = 300;
	
	private static HighLighting inst;
	public static OnClickHandler OnClick;
	
	UI2DSprite sprite;
	Vector3 _center;
	Vector2 _size;

	public static HighLighting setRegion(Vector3 center, Vector2 size)
	{
		if(inst == null)
		{
			PrefabData data = Data.GetByID((int)ID.HighLight) as PrefabData;
			GameObject go = UnityEngine.Object.Instantiate(data.prefab) as GameObject;
			inst = go.GetComponent<HighLighting>();
		}
		else
		{
			inst.gameObject.SetActive(true);
		}
		
		// Setting size needs the sprite cached in Awake, which Unity runs during Instantiate.
		inst.center = center;
		inst.size = size;
		
		return inst;
	}
	
	public static void turnOff()
	{
		// Cleared first so an old handler does not carry over to the next setRegion.
		OnClick = null;
		if(inst!=null)
		{
			inst.gameObject.SetActive(false);
		}
	}
	
	public Vector3 center {
		get {return _center;}
		set { _center = value; this.gameObject.transform.position = _center; }
	}
	
	public Vector2 size {
		get {return _size;}
		set {
			_size = value;
			
			// x drives height and y drives width; size (1, 0.5) gives height 300 and width 150.
			sprite.height = (int)(_size.x*MULTIPLIER);
			sprite.width = (int)(_size.y*MULTIPLIER);
		}
	}
	
	void Awake()
	{
		sprite = this.GetComponent<UI2DSprite>();
	}

	void OnTap()
	{
		if(OnClick != null) OnClick();
	}

}
