/*
 * Per-frame melee unit logic run from Update. With no target, it runs a throttled multi-target
 * path search for the closest enemy. With a target, it attacks once in range, or otherwise repaths
 * at most once a second toward the target's position plus a small offset. Path results arrive
 * later in OnPathCalc and OnPathFound, which replace movePath and curPoint; Update then walks
 * those points one by one. Walls found on a path become targets so the unit breaks through, and a
 * wall of its own team is jumped instead. AttackTarget only starts the swing, and the damage lands
 * in doAttack.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class Attacker : Mover
{
    /// <summary>
    /// Nullable so that having no defend point is distinct from a point at the origin. When it is
    /// set, SearchTarget measures searchRadius from here instead of from the unit.
    /// </summary>
    public Vector3? defendPoint;
    public Transform defendObject;

    public ResourceType resourceType;
    public int amount;

    /// <summary>
    /// Each of these holds the earliest Time.time at which that action may run again, not the time
    /// it last ran.
    /// </summary>
    protected float lastCheckPathTime;
    protected float lastAttackTime;
    protected float lastSearchTime;

    public bool isAttacking;
    /// <summary>
    /// float.MaxValue disables the radius filter in SearchTarget. BattleBarrack sets it to 7.5 for
    /// its defenders.
    /// </summary>
    public float searchRadius = float.MaxValue;
	
     /// <summary>
     /// Index into movePath of the point currently being walked toward.
     /// </summary>
     protected int curPoint;
    protected List<DamageDealer> searchTargets = new List<DamageDealer>();
    /// <summary>
    /// Start seeds this list, and every later reassignment leaves at least one point in it, because
    /// Update reads movePath[curPoint] every frame.
    /// </summary>
    public List<Vector3> movePath = new List<Vector3>();

    public DamageDealer target;
    protected Transform targetTrans;
    /// <summary>
    /// Added to the target's position to get both the walk destination and the point that range is
    /// measured to. It is recomputed in OnPathCalc.
    /// </summary>
    protected Vector3 attackOffset;
    /// <summary>
    /// A value in [0,1] drawn once per target in SetTarget, so the displaced point on a building
    /// stays the same across repaths.
    /// </summary>
    protected float randomFactor;

    /// <summary>
    /// Filled only for BattleBuilding targets. JumpTarget casts it, so it must hold a value
    /// whenever a jump starts.
    /// </summary>
    protected Bounds? targetBounds;

    protected BattleUManager uManager;
	
	
	/// <summary>
	/// While true, Update ignores targets and only moves toward movePath[0], starting from
	/// startJumpPoint.
	/// </summary>
	protected bool isJumping;
  	protected Vector3 startJumpPoint;
	
	protected Vector3 spawnPoint;
	

    protected List<GraphNode> debugList = new List<GraphNode>();
	Vector3 debugPoint;

    protected override void Start()
    {
        base.Start();

        uManager = Static.instance.uManager as BattleUManager;
        spawnPoint = trans.position;
        // Gives Update a valid point to stand on before any path result arrives.
        movePath.Add(spawnPoint);

        if (defendPoint == null && defendObject != null)
            defendPoint = defendObject.position;
    }

    protected virtual void Update()
    {  
		// The jump ends once the unit is within 0.1 units of the landing point (0.01 squared).
		if (isJumping)
		{
			if ((trans.position - movePath[0]).sqrMagnitude < 0.01f)
				isJumping = false;
			else
				JumpTo(movePath[0], startJumpPoint);
			
			return;
		}

        if (target != null)
        {
            Vector3 newPoint = targetTrans.position + attackOffset;

            float dist = Vector3.Distance(trans.position, newPoint); //sqrMagnitue is useless cause of attackOffset that makes attackers a little bit shy, making they fire to enemies place and not to enemy himself

            // The extra 0.25 is hysteresis. A unit that has stopped walking keeps attacking
            // slightly past range, so a target sitting at the edge doesn't toggle walk and attack.
            // Example: with range 2 and distance 2.2, an attacking unit stays put, while a walking
            // one must first get within 2.
            if (dist <= data.attackRange || (curAnimation != anim.walk && dist <= data.attackRange + 0.25f))
            {
                // A wall of the unit's own team is in the way, so the unit jumps over it instead
                // of hitting it.
                if (target as Wall && target.team == team)
                    JumpTarget();
                else
                    AttackTarget();

                return;
            }
            else if (Time.time >= lastCheckPathTime)
            {
                // Repaths at most once per second. Until the new path arrives, the unit keeps
                // walking the old one.
                lastCheckPathTime = Time.time + 1;
                CheckPath(newPoint);
            }
        }
        else
            SearchTarget();

        //Walking
        if ((trans.position - movePath[curPoint]).sqrMagnitude < 0.1f)
            nextMovePoint();
        else
            MoveTo(movePath[curPoint]);

    }

    /// <summary>
    /// The request is asynchronous, and OnPathCalc receives the result.
    /// </summary>
    public virtual void CheckPath(Vector3 position)
    {
        var path = ABPath.Construct(transform.position, position, OnPathCalc, false);
        AstarPath.StartPath(path, false);
    }

    /// <summary>
    /// Moves on to the next waypoint and turns to face it. At the last waypoint it switches to the
    /// stay animation, so curPoint never exceeds Count - 1.
    /// </summary>
    private void nextMovePoint()
    {
        if (curPoint < movePath.Count - 1)
        {
            curPoint++;
            CheckAnimDirection(movePath[curPoint]);
        }
        else
            changeAnim(anim.stay);
    }

    private void OnPathCalc(Path p)
    {
        // Unity's overloaded == makes a destroyed component compare equal to null. The path
        // callback can arrive after the unit has been destroyed.
        if (this == null)
            return;

        debugList = p.path;

        // Only interior nodes are checked: index 0 and the last two nodes are skipped. With 5
        // nodes, i runs over 1 and 2 only.
        int lastPoint = p.path.Count - 2;

        for (int i = 1; i < lastPoint; i++)
        {
            // A wall on the path that is farther than attack range from the target (or any wall, on
            // a walk with no target) becomes the new target, so the unit breaks through.
            if (p.path[i].unit as Wall && (target == null || Vector3.Distance(p.path[i].unit.transform.position, targetTrans.position) > data.attackRange))
            {
                SetTarget(p.path[i].unit as DamageDealer);
                break;
            }
        }

        // The path is smoothed with Funnel. Index 0 is the starting position, so walking begins at
        // index 1. The last point is replaced with the path's exact endPoint.
        if (p.vectorPath.Count > 1) 
        {
            var abp = p as ABPath;
            Modify.Funnel(p);
            movePath = p.vectorPath;
            movePath[movePath.Count - 1] = abp.endPoint;
            curPoint = 1;
        }
        else
        {
            // With zero or one path point, the current position is appended, so curPoint 0 always
            // indexes a real entry and the unit stays roughly in place.
            movePath = p.vectorPath;
            movePath.Add(trans.position);
            curPoint = 0;
        }

        // For a building target, the offset is a displaced point on its bounds. For any other
        // target it is 0.4 units back toward this unit, turned by a whole-degree angle from -30 to
        // 29, so several attackers don't stack on one spot.
        if (targetBounds != null)
            attackOffset = GeomUtil.GetDisplacedPoint(transform.position, (Bounds)targetBounds, randomFactor);
        else if (target != null)
            attackOffset = Quaternion.Euler(0f, UnityEngine.Random.Range(-30, 30), 0f) * ((transform.position - target.transform.position).normalized * 0.4f);
        else
            attackOffset = Vector3.zero;

        CheckAnimDirection(movePath[curPoint]);
    }

    /// <summary>
    /// Runs at most once per second. It halts the unit in place, drops enemies beyond searchRadius
    /// from sPoint, and asks the pathfinder for the closest reachable one. If none remain, the unit
    /// walks back to its spawn point.
    /// </summary>
    public virtual void SearchTarget()
    {
        if (Time.time < lastSearchTime)
            return;

        lastSearchTime = Time.time + 1;

        movePath.Clear();
        movePath.Add(trans.position);
        curPoint = 0;

        changeAnim(anim.stay);

        searchTargets = uManager.GetEnemies(team);

        Vector3 sPoint = defendPoint == null ? transform.position : (Vector3)defendPoint;

        int i;
        // The i-- after RemoveAt keeps the scan from skipping the element that shifts into slot i.
        for (i = 0; i < searchTargets.Count; i++)
        {
            if (Vector3.Distance(sPoint, searchTargets[i].transform.position) > searchRadius)
            {
                searchTargets.RemoveAt(i);
                i--;
            }
        }

        if (searchTargets.Count > 0)
        {
            var targPoints = new Vector3[searchTargets.Count];
            for (i = 0; i < searchTargets.Count; i++)
                targPoints[i] = searchTargets[i].transform.position;

            var path = MultiTargetPath.Construct(trans.position, targPoints, null, OnPathFound);
            // With pathsForAll false, the MultiTargetPath searches only until it reaches the
            // closest target, and OnPathFound reads chosenTarget from that result.
            path.pathsForAll = false;
            AstarPath.StartPath(path, false);
        }
        else if ((trans.position - spawnPoint).sqrMagnitude > 0.1f)
            CheckPath(spawnPoint);
    }

    /// <summary>
    /// Caches the target's transform, its bounds if it is a BattleBuilding, and a fresh
    /// randomFactor. targ must not be null because its transform is read.
    /// </summary>
    protected virtual void SetTarget(DamageDealer targ)
    {
        target = targ;
        targetTrans = targ.transform;

        var bbuild = targ as BattleBuilding;

        if (bbuild != null)
            targetBounds = bbuild.GetBounds();
        else
            targetBounds = null;

        randomFactor = UnityEngine.Random.value;
    }

    private void OnPathFound(Path p)
    {
        if (this == null)
            return;

        var path = p as MultiTargetPath;

        // chosenTarget is negative when no target was reached. The entry is also checked with
        // Unity's null test, because the enemy may have been destroyed while the path was being
        // computed.
        if (path.chosenTarget >= 0 && searchTargets[path.chosenTarget] != null)
            SetTarget(searchTargets[path.chosenTarget]);

        searchTargets.Clear();
    }

    /// <summary>
    /// The unit switches to whoever hit it when it has no target, when the attacker is closer than
    /// the current target, or when the current target's exact type is BattleBuilding or
    /// LootableBuilding. The test uses GetType, so subclasses such as BattleBarrack don't count.
    /// </summary>
    public override void TakeDamage(int damageTaken, DamageDealer from)
    {
        base.TakeDamage(damageTaken, from);

        if (from == target)
            return;

        //change prefered living point under fire
        if (target == null || 
            Vector3.Distance(trans.position, from.transform.position) < Vector3.Distance(trans.position, targetTrans.position) || 
            target.GetType() == typeof(BattleBuilding) || target.GetType() == typeof(LootableBuilding))
            SetTarget(from);
    }
	
	/// <summary>
	/// The landing point comes from GeomUtil.RevertClosestPoint on the wall's bounds. Clearing
	/// target makes Update search again after landing.
	/// </summary>
	protected void JumpTarget()
	{
		isJumping = true;
		
		movePath.Clear();
  		movePath.Add(GeomUtil.RevertClosestPoint(trans.position, (Bounds)targetBounds));
		curPoint = 0;
		
		startJumpPoint = trans.position;
		
		debugPoint = GeomUtil.GetClosestPoint(trans.position, (Bounds)targetBounds);
		target = null;
	}

    /// <summary>
    /// Sets the next allowed attack time attackSpeed seconds ahead and plays the hit animation.
    /// Damage waits until doAttack, which needs isAttacking set here.
    /// </summary>
    protected virtual void AttackTarget() //if enemy is close, then attack
    {
        if (Time.time >= lastAttackTime)
        {            
            lastAttackTime = Time.time + data.attackSpeed;

            CheckAnimDirection(target.transform.position); 
            changeAnim(anim.hit);

            isAttacking = true;
        }
    }
	
	public virtual void doAttack()
	{
        if (!isAttacking)
            return;

        isAttacking = false;
		
		if (unitComponent && unitComponent.hasAttackSound)
			SoundManager.Play(unitComponent.attackClipName, transform.position, 1f);

		// Unity's bool conversion is false for a destroyed target, so the sound still plays but no
		// damage is dealt.
		if (!target)
			return;

		target.TakeDamage(data.damage[idx], this);
	}
	
	public override void OnDeath()
	{
		base.OnDeath();

		// The grave, dust and ghost effects are spawned only for deaths that are on screen.
		if (!GameCamera.ScreenContainsPoint(transform.position))
			return;

		PoolManager.Pools[Hash.combatPool].Spawn(Hash.gravePrefab, transform.position, Quaternion.identity);
        PoolManager.Pools[Hash.particlesPool].Spawn(Hash.graveDustPrefab, transform.position, Quaternion.identity);
        PoolManager.Pools[Hash.combatPool].Spawn(Hash.ghostPrefab, transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Draws the last computed path nodes as flat blue squares while the unit is selected in the
    /// editor.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (!this.enabled)
            return;

        Gizmos.color = Color.blue;
        for (int i = 0; i < debugList.Count; i++)
            Gizmos.DrawWireCube((Vector3)debugList[i].position, new Vector3(0.5f, 0.01f, 0.5f));
    }

    void OnDrawGizmos()
    {
        if (!this.enabled)
            return;
		

        Gizmos.color = Color.red;
		// During a jump, draws the landing point in red and the closest point on the wall in
		// yellow.
		if (isJumping)
		{
			Gizmos.DrawWireCube(movePath[0], new Vector3(0.2f, 0.2f, 0.2f));
			
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireCube(debugPoint, new Vector3(0.2f, 0.2f, 0.2f));
		}
    }
}
