using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Enemy boat of a town defence wave: lands its units on the walkable ground nearest to it. They
/// fight on the defending side of the battle, against the city, like a generated battle's
/// defenders, so the wave is won when none is left.
/// </summary>
public class BoatWave : MonoBehaviour
{
	public int size;
	public Dictionary<MeleeData, int> waveUnits;

	void Start()
	{
		Vector3 shore = Boat.Shore(transform.position + new Vector3(size, 0f, size) * 0.5f);
		// Levelled as BattleUManager levels a battle's defending soldiers.
		int level = Player.unlockedEpisode + 1;

		foreach (KeyValuePair<MeleeData, int> pair in waveUnits)
			for (int i = 0; i < pair.Value; i++)
				Boat.Land(pair.Key, level, UnitTeam.Defenders, shore);
	}
}
