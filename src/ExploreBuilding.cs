/*
 * Builds a building's footprint box from its data and, three seconds after Awake, passes it to
 * Utils.ApplyNavArea.
 */
using System.Collections;
using UnityEngine;

public class ExploreBuilding : Unit
{
    public new BuildingData data { get { return _data as BuildingData; } }

    public virtual Bounds GetBounds()
    {
        if (this.data == null && _data == null)
        {
            Debug.Log(this.gameObject.name);
        }

        // Example: size 4 at the origin gives center (0, 2, 0) and size (4.1, 4, 4.1), so the box
        // rests on the transform.
        Vector3 size = new Vector3(this.data.size, this.data.size, this.data.size);
        Vector3 center = transform.position;
        center.y += size.y * .5f;
        size.x += .1f;
        size.z += .1f;
        return new Bounds(center, size);
    }

    protected override void Awake()
    {
        base.Awake();
        StartCoroutine(ApplyOnStart());
    }

    protected virtual IEnumerator ApplyOnStart()
    {
        yield return new WaitForSeconds(3f);
        Utils.ApplyNavArea(GetBounds(), false, 0, this);
    }

}
