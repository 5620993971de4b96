/*
 * Prepares a group of attacker units. It flags any that sit off the ground, sets their loot, and
 * shuffles them among their own starting spots. The component removes itself when play starts.
 */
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
		foreach(Attacker attacker in list){
			// The mark is stripped first and put back only while the unit still floats, so
			// repeated checks leave a single, current mark.
			if(attacker.name.IndexOf("Floating ") >= 0){
				attacker.name = attacker.name.Replace("Floating ", "");
			}
			if(attacker.transform.localPosition.y != 0){
				Debug.LogError("Alert! Detected a floating "+attacker.name+"!");
				attacker.name = "Floating " + attacker.name;
				detected = true;
			}
		}
		return detected;
	}
	
	public void randomiseUnits()
	{
		BattleBuilding building = transform.GetComponentInChildren<BattleBuilding>();
		if(building != null){
			building.transform.localPosition = Vector3.zero;
			// Snaps the group to half units: x 3.3 becomes round(6.6) / 2 = 3.5.
			transform.position = new Vector3(0.5f*Mathf.Round(transform.position.x*2), 0, 0.5f*Mathf.Round(transform.position.z*2));
		}
		Attacker[] attackers = transform.GetComponentsInChildren<Attacker>();
		if(checkFloating(attackers))
			return;
			
		List<Vector3> pts = new List<Vector3>();
		foreach(Attacker a in attackers)
		{
			pts.Add(a.transform.localPosition);
		}
		
		foreach(Attacker a in attackers)
		{
			if(a.data == null)a.Deserialize();
			if(a.data.ID == (int)ID.GoblinMelee || a.data.ID == (int)ID.GoblinRanged || a.data.ID == (int)ID.Orc)
			{
				a.resourceType = ResourceType.Gold;
				if(a.data.ID == (int)ID.Orc)
					a.amount = 10;
				else
					a.amount = 5;
			} else if(a.data.ID == (int)ID.Troll) {
				a.resourceType = ResourceType.Stone;
				a.amount = 5;
			}
		
			// Each attacker takes a random spot that is still free, so the spots are reshuffled
			// among the attackers, each nudged by at most 0.01 on x and z.
			int choice = UnityEngine.Random.Range(0, pts.Count);
		
			a.team = joinSide;
			a.transform.localPosition = pts[choice] + new Vector3(-0.01f+0.02f*UnityEngine.Random.value, 0, -0.01f+0.02f*UnityEngine.Random.value);
			if(building != null){
				a.defendObject = building.transform;
				a.searchRadius = patrolDistance;
			} else {
				a.defendObject = null;
				a.searchRadius = scentDistance;
			}
			pts.RemoveAt(choice);
		}
	}
}
