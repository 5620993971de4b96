/*
 * Wall building whose sprite shows joins with adjacent walls: wallOrient picks one of four sprites
 * in the level's block starting at 4 * idx. After start it marks its nav area with a value scaled
 * by HP, and a frame later adds its joins to neighbouring walls. Damage reapplies the area, and
 * death removes the joins.
 */
using UnityEngine;
using Pathfinding;
using Pathfinding.Util;
using System.Collections;
using System.Collections.Generic;

public class Wall : BattleBuilding
{
    private int _wallOrient;

    public WallData data { get { return this._data as WallData; } }

    public WallOrient wallOrient
    {
        get
        {
            return (WallOrient)this._wallOrient;
        }

        set
        {
            // Out-of-range values fall back to orientation 0; the sprite lookup adds the level's
            // offset of 4 * idx.
            this._wallOrient = (int)value;
            if (this._wallOrient < 0 || this._wallOrient + 4 * this.idx >= this.data.sprites.Count)
                this._wallOrient = 0;
            SpriteRenderer renderer = this.GetComponent<SpriteRenderer>();
            renderer.sprite = this.data.sprites[this._wallOrient + (4 * this.idx)];
        }
    }

    public void ChangeNeighbors(bool inc = true)
    {
        if(AstarPath.active == null)
            return;
        GridGraph graph = AstarPath.active.astarData.gridGraph;
        // The node list is borrowed from ListPool and is released on both exit paths.
        List<GraphNode> nodes = graph.GetNodesInArea(this.GetBounds());

        if (nodes == null || nodes.Count == 0)
        {
            if (nodes != null)
                ListPool<GraphNode>.Release(nodes);
            return;
        }
        // Only the last node in the wall's bounds is inspected, and that node's connections decide
        // which walls change.
        GraphNode node = nodes[nodes.Count - 1];

        node.GetConnections((other) =>
            {
                Wall otherWall = other.unit as Wall;
                if (otherWall && otherWall != this)
                {
                    // A neighbour with greater z gets 2 and one with greater x gets 1, checked in
                    // that order, recording walls on its lower sides; a neighbour at 1 becomes 3,
                    // and death subtracts the same amount.
                    if (other.position.z > node.position.z)
                    {
                        otherWall.wallOrient += inc ? 2 : -2;
                    }
                    else if (other.position.x > node.position.x)
                    {
                        otherWall.wallOrient += inc ? 1 : -1;
                    }
                }
            });
        ListPool<GraphNode>.Release(nodes);
    }


    protected override IEnumerator ApplyOnStart()
    {
        yield return new WaitForEndOfFrame();
        // Waits for the end of the frame before marking the nav area with data.ratio * HP.
        Utils.ApplyNavArea(this.GetBounds(), true, data.ratio * this.HP, this);
        StartCoroutine(OnFirstFrame());
    }

    protected virtual IEnumerator OnFirstFrame()
    {
        yield return new WaitForEndOfFrame();
        ChangeNeighbors();
    }

    public override void TakeDamage(int damageTaken)
    {
        base.TakeDamage(damageTaken);
        // Reapplies the area only while the wall is alive, so the value follows remaining HP; a
        // ratio of 2 with HP at 40 gives 80.
        if (!this.dead)
        {
            Utils.ApplyNavArea(this.GetBounds(), true, data.ratio * this.HP, this);
        }
    }

    public override void OnDeath()
    {
        base.OnDeath();
        ChangeNeighbors(false);
    }
}
