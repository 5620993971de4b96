/*
 * A map pile the hero walks to and collects in explore mode. OnTap stops the hero and sidekick,
 * then either loots at once when showUsed is set, or adds a DistanceTrigger that calls doUse when
 * the champion comes near and sends the champion there. doUse faces the champion to the pile and
 * plays the hit animation, and castRoutine after 0.6 s marks it looted or plays a "collect"
 * animation. Setting isLooted fires the tap handler, removes the Trig child, opens the object,
 * hides it unless showUsed and passes its bounds to Utils.ApplyNavArea with true.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Представляет наземную гору сокровищ
/// </summary>
public class Loot : MonoBehaviour
{
    public TapHandler tapped;

    public LootType dropType;
    public int dropCount; //сколько лута выпадет

    [System.NonSerialized]
    protected bool looted;
    public virtual bool isLooted {
        get {
            return looted;
        }
        set {
            // One-way flag: assigning false, or true when already looted, does nothing, so the
            // side effects run at most once.
            if (looted == value || !value) return;
            looted = true;
            if (tapped != null)
                tapped.Invoke();
            Trig trig = GetComponentInChildren<Trig>();
            if (trig != null) Destroy(trig.gameObject);
            doOpen();
            gameObject.SetActive(showUsed);
            Utils.ApplyNavArea(GetBounds(), true);
        }
    }
    public bool showUsed;

    public Vector2 stopBounds = Vector2.one;
    public Vector2 stopCenter = Vector2.zero;
    public enum LootType { 
        none,
        coin,
        wood,
        stone,
        emerald,
        keystone,
        token
    }
    public delegate void TapHandler();
    protected virtual void OnTap(Vector3 point)
    {
        Hero hero = ((ExploreSManager)Static.instance.sManager).hero;
        hero.Stay();
        if (hero.sidekick != null)
        {
            hero.sidekick.Stay();
        }
        if (showUsed) {
            isLooted = true;
            return;
        }
        DistanceTrigger distTrig = gameObject.AddComponent<DistanceTrigger>();
        Hero champion = ((ExploreSManager)Static.instance.sManager).champion;
        // Trigger radius is the footprint diagonal, so stopBounds (1,1) gives about 1.41.
        distTrig.distance = stopBounds.magnitude;
        distTrig.walker = champion.transform;
        distTrig.walkerInRadius = doUse;
        champion.MoveToPoint(transform.position);
    }
    void doUse()
    {
        Hero champion = ((ExploreSManager)Static.instance.sManager).champion;
        champion.Stay();
        champion.CheckAnimDirection(GetBounds().center);
        champion.changeAnim(Mover.anim.hit);
        // Runs on the champion, so hiding the looted pile does not stop it before he stands again.
        champion.StartCoroutine(castRoutine(champion));
    }
    IEnumerator castRoutine(Hero mover)
    {
        Trig trig = GetComponentInChildren<Trig>();
        if (trig != null)
        {
            Destroy(trig.gameObject);
        }
        yield return new WaitForSeconds(0.6f);
        // When an Animator is present this routine plays "collect" and leaves isLooted unchanged.
        if (!showUsed)
        {
            var anim = gameObject.GetComponent<Animator>();
            if (anim == null)
            {
                isLooted = true;
            }
            else
            {
                anim.Play("collect");
            }
        }
        else
        {
            isLooted = true;
        }
        yield return new WaitForSeconds(0.4f);
        // Returns the champion to idle only if he has not started moving again during the 1 s
        // sequence.
        if (!(mover.moved)) mover.changeAnim(Mover.anim.stay);
    }
    public virtual void doLoot(){
        isLooted = true;
        Static.instance.sManager.SaveGame();
        // The pile is marked and saved first; a count of zero or less, or an object of exactly
        // type MapEnemy, stops there, and keystone and none have no payout case.
        if (dropCount <= 0 || GetType() == typeof(MapEnemy)) return;
        switch (dropType)
        {
            case LootType.coin:
                GUIManager.instance.SpawnResourceParticles(transform.position, dropCount, ResourceType.Gold);
                Production.AddToPlayer(ResourceType.Gold, dropCount);
                FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Gold], transform.position);
                break;
            case LootType.emerald:
                GUIManager.instance.SpawnResourceParticles(transform.position, dropCount, ResourceType.Gem);
                Production.AddToPlayer(ResourceType.Gem, dropCount);
                FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Gem], transform.position);
                break;
            case LootType.token:
                // Tokens go straight into PPlayer.resources with no particles, unlike the other
                // types, which go through Production.AddToPlayer.
                PPlayer.resources[ResourceType.Token] += dropCount;
                FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Token], transform.position);
                break;
            case LootType.stone:
                GUIManager.instance.SpawnResourceParticles(transform.position, dropCount, ResourceType.Stone);
                Production.AddToPlayer(ResourceType.Stone, dropCount);
                FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Stone], transform.position);
                break;
            case LootType.wood:
                GUIManager.instance.SpawnResourceParticles(transform.position, dropCount, ResourceType.Wood);
                Production.AddToPlayer(ResourceType.Wood, dropCount);
                FloatingGUI.instance.ShowNumber(dropCount, GUIManager.resourceColors[ResourceType.Wood], transform.position);
                break;
        }  
    }

    public virtual void doOpen()
    {
        Utils.ApplyNavArea(GetBounds(), true);
    }

    public virtual Bounds GetBounds(){
        // Example: stopBounds (2,3) at the origin gives a box centered at y 0.5 sized 2.1 by 1 by
        // 3.1; the extra 0.1 pads each horizontal side by 0.05.
        Vector3 size = new Vector3(stopBounds.x, 1f, stopBounds.y);
        Vector3 point = transform.position + new Vector3(stopCenter.x, 0f, stopCenter.y);
        point.y += size.y * 0.5f;
        size.x += 0.1f;
        size.z += 0.1f;
        return new Bounds(point, size);
    }

    void Start()
    {
        StartCoroutine(ApplyOnStart());
    }
    protected virtual IEnumerator ApplyOnStart()
    {
        yield return new WaitForEndOfFrame();
        // Only piles at ground height y == 0 apply their navigation area, after the first frame
        // ends, using the current looted flag.
        if (transform.position.y == 0)
            Utils.ApplyNavArea(GetBounds(), isLooted);
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        var bounds = GetBounds();
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }
}
