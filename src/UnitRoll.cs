using UnityEngine;
using System.Collections.Generic;

public class UnitRoll : MonoBehaviour {

	public int patrolDistance = 5;
	public int scentDistance = 8;
	public UnitTeam joinSide = UnitTeam.Defenders;
	
	private void Start()
	{
		Destroy(this);
	}
	
	public static bool checkFloating(Attacker[] list)
	{
		bool detected=false;
		foreach(Attacker A in list){
			// A "Floating " prefix left from an earlier check is cleared first, so it is never
			// added twice.
			if(A.name.IndexOf("Floating ") >= 0){
				A.name = A.name.Replace("Floating ", "");
			}
			if(A.transform.localPosition.y != 0){
				Debug.LogError("Alert! Detected a floating "+A.name+"!");
				A.name = "Floating " + A.name;
				detected = true;
			}
		}
		return detected;
	}
	
	public void randomiseUnits()
	{
		BattleBuilding bb = transform.GetComponentInChildren<BattleBuilding>();
		if(bb != null){
			bb.transform.localPosition = Vector3.zero;
			// With a building present, the group snaps to a half-unit grid and the building is
			// centred on it.
			transform.position = new Vector3(0.5f*Mathf.Round(transform.position.x*2), 0, 0.5f*Mathf.Round(transform.position.z*2));
		}
		Attacker[] A = transform.GetComponentsInChildren<Attacker>();
		// Any unit with y not equal to 0 stops the shuffle so the level can be fixed first.
		if(checkFloating(A))
			return;
			
		List<Vector3> pts = new List<Vector3>();
		foreach(Attacker a in A)
		{
			pts.Add(a.transform.localPosition);
		}
		
		foreach(Attacker a in A)
		{
			if(a.data == null)a.Deserialize();
			// IDs 1 to 3 drop gold, with 10 for ID 3 and 5 for the others. ID 4 drops 5 stone.
			if(a.data.ID == 1 || a.data.ID == 2 || a.data.ID == 3)
			{
				a.resourceType = ResourceType.Gold;
				if(a.data.ID == 3)
					a.amount = 10;
				else
					a.amount = 5;
			} else if(a.data.ID == 4) {
				a.resourceType = ResourceType.Stone;
				a.amount = 5;
			}
		
			// Units swap among the original positions without repeats. Each one gets jitter of
			// ±0.01 so none sit exactly on top of another.
			int choice = UnityEngine.Random.Range(0, pts.Count);
		
			a.team = joinSide;
			a.transform.localPosition = pts[choice] + new Vector3(-0.01f+0.02f*UnityEngine.Random.value, 0, -0.01f+0.02f*UnityEngine.Random.value);
			// Units near a building guard it within patrolDistance. Otherwise they roam, using
			// scentDistance.
			if(bb != null){
				a.defendObject = bb.transform;
				a.searchRadius = patrolDistance;
			} else {
				a.defendObject = null;
				a.searchRadius = scentDistance;
			}
			pts.RemoveAt(choice);
		}
	}
}
