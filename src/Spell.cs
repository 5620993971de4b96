/*
 * Base unit for spells, exposing its data as SpellData.
 */
using UnityEngine;

public class Spell : Unit {

    public SpellData data
    {
        get
        {
            return _data as SpellData;
        }
    }
    protected virtual void Start()
    {

    }
}
