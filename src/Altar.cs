/*
 * An altar the enchantress hero walks to and uses. A tap sends the hero toward it with a 1.5-unit
 * distance trigger. On arrival the hero stops and plays the hit animation, and 0.6 s later
 * castRoutine enables an altar that is off, removes its child Trig and reports the altar ID
 * through tapped. Assigning state drives the Animator, so its state names must match the
 * AltarState names.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Altar : MonoBehaviour {
	public delegate void TapHandler(int i);
	public TapHandler tapped;

	public Sprite haveGem, noGem;
	public SpriteRenderer gemIcon;

	public SpriteRenderer[] coloredObjects;

	private Animator anim;

	[NonSerialized]
	public int ID;

	[SerializeField]
	protected AltarState _state = AltarState.off;
	/// <summary>
	/// Fetches the Animator itself because assignment can come before Start. The child Trig stays
	/// active in every state except on.
	/// </summary>
	public AltarState state {
		get {
			return _state;
		} 
		set {
			if(anim == null)anim = GetComponent<Animator>();
			_state = value;
			
			Trig trig = GetComponentInChildren<Trig>();
			if(trig!=null){
				trig.gameObject.SetActive( _state != AltarState.on );
			}
			
			anim.Play(_state.ToString());
		}
	}

	public Color color{
		get{
			return coloredObjects[0].color;
		}
		set{
			for(int i=0;i<coloredObjects.Length;i++){
				coloredObjects[i].color = value;
			}
		}
	}

	private void Start(){
		anim = GetComponent<Animator>();
		anim.Play(state.ToString());
	}

	public void unlock(){
		if(state == AltarState.empty  ){
			state = AltarState.off;
			anim.Play(state.ToString());
			gemIcon.sprite = haveGem;
		}
	}

		
	private void OnTap(Vector3 point){
		DistanceTrigger trig = gameObject.AddComponent<DistanceTrigger>();
		Hero hero = ((ExploreSManager)Static.instance.sManager).enchantress;
		trig.distance = 1.5f;
		trig.walker = hero.transform;
		trig.walkerInRadius = doUse;
		
		hero.MoveToPoint(transform.position,true,false, true);
		
	}
		
	private void doUse(){
		Hero hero = ((ExploreSManager)Static.instance.sManager).enchantress;
		
		hero.Stay();
		
		hero.CheckAnimDirection(transform.position);
		
		hero.changeAnim(Mover.anim.hit);
		StartCoroutine(castRoutine(hero));
	}
	
	private IEnumerator castRoutine(Hero mover){
		yield return new WaitForSeconds(.6f);
		if(state == AltarState.off ){
			anim.Play("enable");

			Trig trig = GetComponentInChildren<Trig>();
			Destroy(trig.gameObject);
		}

		// Called without a null check, so a handler must be set before any cast completes.
		tapped (this.ID);

		yield return new WaitForSeconds(.4f);
		// The hero goes back to the stay animation only if it did not start moving during the
		// wait.
		if(!mover.moved){
			mover.changeAnim(Mover.anim.stay);
		}
	}

	public void animate(){
		anim.Play(state.ToString());
	}
}
