/*
 * Serializable spell settings: each SingleSpellData gives a prefab, area, delay, target team,
 * mask, level requirement, icons and a list of stat modifiers with per-entry value and duration
 * arrays.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SingleSpellData {
	public GameObject prefab;
	public float radius;
	public float applyDelay;
	public UnitTeam targetTeam;
	public int unitMask;
	public int levelRequirement = 1;
	public Sprite activeIcon, inactiveIcon;
	public SpellModifierData[] modifiers;
}

[System.Serializable]
public class SpellModifierData {
	public int unitMask;
	public UnitProp property;
	public float[] value;
	public GameObject prefab;
	public float[] duration;
}

[System.Serializable]
public class SpellDataOLD : MonoBehaviour {

	[HideInInspector]
	public List<SingleSpellData> spellData = new List<SingleSpellData>();

}
