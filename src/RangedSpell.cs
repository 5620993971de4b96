/*
 * Spell that fires its MagicBullet prefab a level-dependent number of times. Cast creates one
 * bullet per step, copies team, range and value for level idx, scatters it around the caster and
 * waits bulletDelay before the next.
 */
using UnityEngine;
using System.Collections;

public class RangedSpell : Spell {
    public SpellRangedData data
    {
        get
        {
            return _data as SpellRangedData;
        }
    }

	protected override void Start ()
	{
        
        base.Start();
        StartCoroutine(Cast());
	}


    IEnumerator Cast()
    {
        

        for (int i = 0; i < data.bulletCount[idx]; i++)
        {
            MagicBullet bullet = Instantiate(data.bullet) as MagicBullet;

            bullet.targetTeam = data.team;
            bullet.range = data.bulletRange[idx];
            bullet.value = data.bulletValue[idx];
            bullet.transform.position = transform.position + new Vector3(Random.Range(-1, 1), 0, Random.Range(-1, 1));
            yield return new WaitForSeconds(data.bulletDelay[idx]);
        }
    }
	
	
}
