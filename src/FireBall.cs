/*
 * Drops a fireball from above onto the point where it was created, then damages melee units around
 * it. Update moves it at 8 units per second and calls Bang once it is within 0.1 units. Bang plays
 * the effect, shakes the camera and hits each targetTeam unit in range whose data is MeleeData.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireBall : MagicBullet
{
    public Vector3 movePos;
    public GameObject effect;

    bool move = true;

    protected override void Start()
    {
        movePos = transform.position;
        // Subtracting this starts the ball about 6.2 units away, mostly above, so the fall lasts
        // about 0.8 s, well before the 2.5 s destroy.
        transform.position -= new Vector3(0.5f, -6f, -1.5f);
        Destroy(gameObject, 2.5f);        
    }
    protected override void Bang()
    {
        if (effect != null)
        {
            effect = Instantiate(effect) as GameObject;
            effect.transform.position = transform.position;
            Destroy(effect.gameObject, 2.5f);
        }
        GameCamera.SetCameraShake(20f, false);
        BattleUManager manager = Static.instance.uManager as BattleUManager;
        if (manager == null) return;

        List<DamageDealer> units = manager.getUnitsByTeam(targetTeam);
        foreach (var item in units)
        {
            if (Vector3.Distance(item.transform.position, transform.position) <= range && item.data as MeleeData != null)
            {
                item.TakeDamage(value);
            }
        }
    }

    void Update()
    {
        if (move)
        {
            transform.position = Vector3.MoveTowards(transform.position, movePos, Time.deltaTime * 8f);
            if ((transform.position - movePos).sqrMagnitude < 0.01f)
            {
                Bang();
                move = false;
            }
        }
    }
}
