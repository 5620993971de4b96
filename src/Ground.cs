/*
 * Battle projectiles. Bullet.Spawn takes a prefab from the projectiles pool and calls Set, which
 * stores target, damage and shooter, offsets the aim point by random noise and starts
 * ExpireRoutine. DurationRoutine flies to the destination, damages a target still in reach, then
 * runs ImpactEffect and Fade. Arrow shows a broken sprite stuck to the target and fades it out.
 * FireExplosion, a MagicBullet, damages melee units of its team in range once on Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Arrow : Bullet
{
    [SerializeField]
    private Sprite brokenArrowSprite;

    private SpriteRenderer spriteRenderer;
    private Sprite originalSprite;
    private Color originalColor;

    protected override void Awake()
    {
        base.Awake();

        this.spriteRenderer = this.GetComponent<SpriteRenderer>();
        this.originalColor = this.spriteRenderer.color;
        this.originalSprite = this.spriteRenderer.sprite;
    }

    /// <summary>
    /// Spawned arrows come from a pool, so the broken sprite and faded color of a previous hit are
    /// reset on each enable.
    /// </summary>
    private void OnEnable()
    {
        this.spriteRenderer.sprite = this.originalSprite;
        this.spriteRenderer.color = this.originalColor;
    }

    protected override IEnumerator ImpactEffect()
    {
        if(this.target == null)
            yield return false;

        this.spriteRenderer.sprite = this.brokenArrowSprite;

        StartCoroutine(FollowTarget());

        yield return new WaitForSeconds(0.15f);

        Color fadeColor = this.spriteRenderer.color;
        // Alpha falls by 3 per second, so an opaque arrow vanishes about 0.33 s after the 0.15 s
        // pause.
        while(fadeColor.a > 0f)
        {
            fadeColor.a -= Time.deltaTime * 3f;
            this.spriteRenderer.color = fadeColor;

            if(this.target == null)
                break;
            
            yield return null;
        }
        
    }
    protected IEnumerator FollowTarget()
    {
        // Keeps the impact offset so the arrow stays at the same spot relative to the moving
        // target.
        Vector3 initialOffset = this.target.transform.position - this.transform.position;

        while(this.target != null)
        {
            this.transform.position = target.transform.position - initialOffset;
            yield return null;
        }
    }

}

public class Bullet : SpawnableProp 
{
	protected static Vector3 projectileOffset = Hash.isometricUpward * 0.65f;
	protected static Vector2 angleCounter = new Vector2(1f, -1f);

	protected Vector3 destination{
		// With autoTrack and a live target the aim point follows the target each frame, keeping
		// the noise picked in Set.
		get{ return autoTrack && target != null ? 
                    target.transform.position + projectileOffset + noise : 
                    _destination;
		}
		set{ _destination = value; }
	}
	protected DamageDealer target;
	protected Unit from;
	protected bool autoTrack;
	protected Vector3 _destination;

    protected float rangeSqr = 2f;//Как близко пуля может попасть в юнита
    protected int damage = 50;

    protected float noiseAmount = 0.15f;
    protected Vector3 noise = Vector3.zero;

	protected delegate void EventHandler();
	protected EventHandler updateRotationFunc;

	protected virtual void Awake()
	{
		if(GetComponent<SpriteRenderer>())
			updateRotationFunc = UpdateIsometricRotation;
		else
			updateRotationFunc = Update3DRotation;
	}

    /// <summary>
    /// Set is called with autoTrack left true; a prefab without a Bullet component is spawned but
    /// not set.
    /// </summary>
    public static void Spawn(Transform bulletPrefab, Vector3 initialPosition, DamageDealer target, int damage, Unit from = null)
    {
        Transform bullet = PoolManager.Pools[Hash.projectilesPool].Spawn(bulletPrefab, 
            initialPosition + projectileOffset, Hash.isometricRotation);

		Bullet b = bullet.GetComponent<Bullet>();
		if(b)
            b.Set(target, damage, from);
    }
	private void Set(DamageDealer target, int damage, Unit from = null, bool autoTrack = true)
	{
		this.target = target;
		this.damage = damage;
		this.from = from;
		this.autoTrack = autoTrack;
        this.noise = Hash.isometricUpward * Random.Range(-noiseAmount, noiseAmount) + 
            Hash.isometricSide * Random.Range(-noiseAmount, noiseAmount);
        this.destination = target != null ? 
            target.transform.position + projectileOffset + noise : 
            transform.position;

		StartCoroutine(ExpireRoutine());
	}

	protected override IEnumerator DurationRoutine()
	{
        var bb = target as BattleBuilding;
        // The threshold is a squared distance: a building of size 3 gives 0.6, ending the flight
        // about 0.77 units out; other targets use 0.1, about 0.32.
        float fuse = bb ? bb.data.size * 0.2f : 0.1f;   
        while((transform.position - destination).sqrMagnitude > fuse)
		{
            

			transform.position = Vector3.MoveTowards(transform.position, destination, Time.deltaTime * 10f);

			if(updateRotationFunc != null)
				updateRotationFunc();
			yield return null;
		}

        if (target != null)
        {
            // rangeSqr 2 means the target must be within about 1.41 units when the flight ends;
            // otherwise there is no damage and no ImpactEffect.
            if ((transform.position - target.transform.position).sqrMagnitude <= rangeSqr)
            {
                if (from as DamageDealer)
                    target.TakeDamage(damage, from as DamageDealer);
                else
                    target.TakeDamage(damage);
                
            
                yield return StartCoroutine(ImpactEffect());
            }
        }

		yield return StartCoroutine(Fade());
	}

	protected virtual IEnumerator Fade()
	{
		yield return null;
	}

	protected void UpdateIsometricRotation()
	{
		var angle = transform.localEulerAngles;
		var deltaPos = new Vector2(destination.x - transform.position.x, destination.z - transform.position.z);
		// Vector2.Angle is unsigned (0 to 180 degrees) from the (1,-1) diagonal, so the sign is
		// flipped when the x and z steps sum below zero.
		angle.z = Vector2.Angle(angleCounter, deltaPos);
		if(deltaPos.x + deltaPos.y < 0f)
			angle.z = -angle.z;
		transform.localEulerAngles = angle;
	}

	protected void Update3DRotation()
	{
		var dQuat = Quaternion.LookRotation(destination - transform.position, Vector3.up);
		transform.rotation = Quaternion.Lerp(transform.rotation, dQuat, Time.deltaTime * 5f);
	}

	protected virtual IEnumerator ImpactEffect()
	{
		yield return false;
	}

}

public class FireExplosion : MagicBullet
{
    protected override void Start()
    {
        Destroy(gameObject, 2.5f);
        Bang();
    }

    protected override void Bang()
    {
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
}
