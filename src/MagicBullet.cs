/*
 * Base for spell effects; RangedSpell sets targetTeam, range and value on each instance.
 */
using UnityEngine;

public class MagicBullet : MonoBehaviour {

    public UnitTeam targetTeam;
    public float range;
    public int value;

    protected virtual void Start()
	{


	}
	protected virtual void Bang()
	{


    }
}
