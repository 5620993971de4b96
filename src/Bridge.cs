/*
 * A bridge built for a resource price. A tap asks Production to pay resourceCount of buildFor,
 * with doUse as the callback. doUse marks the bridge built and runs buildRoutine, which spawns a
 * worker that walks to each BridgeBlock, strikes it three times, then shows it and opens its
 * navigation area. initBuildable must run first to hide unbuilt blocks and close their area.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Bridge : MonoBehaviour {
	public delegate void TapHandler();
	public TapHandler tapped;
	public ResourceType buildFor;
	public int resourceCount;

	[NonSerialized]
	protected bool _isBuilt;
	public virtual bool isBuilt { 
		get{ 
			return _isBuilt; 
		} 
		set {  
			// One-way flag: false or a repeated true is ignored, and only the first true fires
			// tapped and destroys the child Trig.
			if(_isBuilt == value || value != true ) return;
			_isBuilt = true;

			if (tapped != null) {
				tapped();
			}
			Trig trig = GetComponentInChildren<Trig>();
			if(trig!=null){
				Destroy(trig.gameObject);
			}
		}
	}

	public BridgeBlock[] blocksToBuild;
	public Transform enterPoint;
	public bool showUsed = false;
	/// <summary>
	/// Raised before each walk and cleared by the mover's unitReached callback; buildRoutine polls
	/// it each frame.
	/// </summary>
	bool walkFlag = false;

	protected virtual void OnTap(Vector3 point){
		EnumDictionary pay = new EnumDictionary();
		pay[buildFor] = resourceCount;
		Production.instance.Pay (pay, doUse );
	}
	
	protected void doUse(){
		isBuilt = true;
		StartCoroutine( buildRoutine() );
	}

	void flagDown(){
		walkFlag = false;
	}

	IEnumerator buildRoutine(){
		GameObject particlePrefab = ((PrefabData)Data.GetByID((int)ID.SpawnEffect_Small)).prefab;
		GameObject partIn = Instantiate(particlePrefab ) as GameObject;
		partIn.transform.position = enterPoint.position;
		yield return new WaitForSeconds(.25f);

		GameObject workerObject = Instantiate(((MeleeData)Data.GetByID ((int)ID.Worker)).prefab[0]) as GameObject;
		Attacker worker = workerObject.AddComponent<Attacker>();
		// The Furniture team and a disabled component keep the worker out of combat logic, and
		// playAllUnits leaves Furniture attackers disabled.
		worker.team = UnitTeam.Furniture;
		worker.data = Data.GetByID((int)ID.Worker) as UnitData;
		worker.Serialize();
		worker.enabled = false;
		worker.transform.position = enterPoint.position;

		foreach( BridgeBlock block in blocksToBuild ){
			yield return new WaitForSeconds(.35f);
			Vector3 newPos = block.getPoint(worker.transform.position);
			CinematicMover mov = workerObject.AddComponent<CinematicMover>();
			mov.sleeper = true;

			mov.target = newPos;
			mov.unit = worker;
			mov.unit.CheckPath(newPos);
			mov.unitReached = flagDown;
			walkFlag = true;
			while(walkFlag){
				yield return null;
			}
			
			yield return new WaitForSeconds(.2f);
			// Faces the block's far edge point.
			worker.CheckAnimDirection(block.getPoint(worker.transform.position, false));
			yield return new WaitForEndOfFrame();
			worker.changeAnim(Mover.anim.hit);
			worker.isAttacking = true;
			
			
			yield return new WaitForSeconds(1);
			worker.changeAnim(Mover.anim.hit);
			worker.isAttacking = true;
			
			yield return new WaitForSeconds(1);
			worker.changeAnim(Mover.anim.hit);
			worker.isAttacking = true;
			
			yield return new WaitForSeconds(.4f);
			// The block is shown before ApplyNavArea because an inactive collider reports empty
			// bounds. initBuildable reads the bounds before hiding the block for the same reason.
			block.gameObject.SetActive(true);
			
			Utils.ApplyNavArea(block.collider.bounds,true,0);
			
			yield return new WaitForSeconds(.35f);
			
		}
		
		yield return new WaitForSeconds(.25f);
		GameObject partOut = Instantiate(particlePrefab ) as GameObject;
		partOut.transform.position = worker.transform.position;
		yield return new WaitForSeconds(.25f);
		
		Destroy(worker.gameObject );
		Destroy(worker);
	}

	public virtual void initBuildable(){
		if(isBuilt) return;
		blocksToBuild = GetComponentsInChildren<BridgeBlock>();
		foreach( BridgeBlock block in blocksToBuild ){
			Utils.ApplyNavArea(block.collider.bounds,false,0);
			block.gameObject.SetActive(false);
		}
	}
}
