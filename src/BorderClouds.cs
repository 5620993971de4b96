using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BorderClouds : MonoBehaviour 
{
	//start with bottom left corner, go counterclockwise
	//0 x- goes to top
	//1 z- goes to left
	//2 x+ goes down
	//3 z+ goes to right
	public GameObject top;
	public GameObject bottom;
	public GameObject left;
	public GameObject right;
	public GameObject[] neg2;
	public GameObject[] neg3;
	public GameObject[] pos2;
	public GameObject[] pos3;

	private int ignore = -1;
	private MapEnemy[] enem;
	private Altar[] alts;
	private bool initDone=false;
	
	public void init()
	{
		enem = transform.parent.GetComponentsInChildren<MapEnemy>();
		alts = transform.parent.GetComponentsInChildren<Altar>();
		foreach(Altar a in alts){
			a.tapped += check;
		}
		foreach(MapEnemy e in enem){
			e.tapped += check;
		}
		check();
		initDone=true;
	}
	
	/// <summary>
	/// The given altar ID counts as switched on even if its state has not changed yet (unless it
	/// still waits for its key), and the ignore is cleared again afterwards.
	/// </summary>
	public void check(int tappedAltarID){
		ignore = tappedAltarID;
		check();
		ignore = -1;
	}
	
	/// <summary>
	/// The clouds clear only when every altar is on and every enemy is looted. If this is already
	/// true during init, they are removed at once without fading.
	/// </summary>
	public void check()
	{
		foreach(Altar a in alts){
			if(a.state!=AltarState.on && (a.ID!=ignore || a.state==AltarState.empty))
				return;
		}
		foreach(MapEnemy e in enem){
			if(!e.isLooted)
				return;
		}
		if(initDone){
			StartCoroutine(hideClouds());
		} else {
			Destroy(gameObject);
			Destroy(this);
		}
	}
	
	private IEnumerator hideClouds()
	{
		SpriteRenderer[] clouds = GetComponentsInChildren<SpriteRenderer>();
		// The alpha drops by 0.05 every 0.05 s, so a full fade takes about one second. All clouds
		// copy the first cloud's colour.
		while(clouds[0].color.a > 0.0f)
		{
			Color c = clouds[0].color;
			c.a -= 0.05f;
			foreach(SpriteRenderer cloud in clouds){
				cloud.color = c;
			}
			yield return new WaitForSeconds(0.05f);
		}
		Destroy(gameObject);
		Destroy(this);
	}
}
