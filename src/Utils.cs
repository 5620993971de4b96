/*
 * Copies one GameObject's appearance and components onto another in place, and marks pathfinding
 * grid nodes. copyObjects clones the source, passes the clone to copyComponents, replaces the
 * target's children with the clone's, then destroys the clone. copyComponents pairs components by
 * exact type, copies a few engine types member by member and the rest through copyPropsFields
 * reflection. ApplyNavArea stands apart and edits the active A* grid graph.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class Utils
{

	public	static	void		copyObjects(GameObject to, GameObject from)
	{
		// Working on an instance leaves the source untouched, since its children are reparented
		// away below.
		from = Object.Instantiate(from) as GameObject;
		from.transform.position = to.transform.position;

		copyComponents(to, from);

		// Iterating backwards keeps the remaining indices valid as children are destroyed.
		for (int i = to.transform.childCount - 1; i >= 0; i--)
		{
			Object.DestroyImmediate(to.transform.GetChild(i).gameObject);
		}
		// Reparenting removes the child from the clone, so index 0 reaches the next child until
		// none remain.
		while (from.transform.childCount > 0)
		{
			from.transform.GetChild(0).parent = to.transform;
		}

		// Instantiate appends "(Clone)" to the name, so stripping it gives the target the source's
		// own name.
		to.name = from.name.Replace("(Clone)", "");

		Object.DestroyImmediate(from);
	}

	public	static	void		copyComponents(GameObject to, GameObject from)
	{
		// The target stays inactive while components are removed and added, and is reactivated at
		// the end.
		to.SetActive(false);

		Component[] fromComponents = from.GetComponents<Component>();
		Component[] toComponents = to.GetComponents<Component>();

		List<Component> usedComponents = new List<Component>();

		bool foundDst;
		foreach (Component dstCmp in toComponents)
		{

			foundDst = false;
			foreach (Component srcCmp in fromComponents)
			{
				// usedComponents lets each source component match only one target component, so
				// two components of one type on each side pair up in order.
				if (usedComponents.Contains(srcCmp) == false && dstCmp.GetType() == srcCmp.GetType())
				{
					//copy fields
					usedComponents.Add(srcCmp);
					if (srcCmp is Transform)
					{
						Transform srcTms = srcCmp as Transform;
						Transform dstTms = dstCmp as Transform;
						dstTms.rotation = srcTms.rotation;
						dstTms.localScale = srcTms.localScale;
					}
					else if (srcCmp is SpriteRenderer)
					{
						SpriteRenderer srcSpR = srcCmp as SpriteRenderer;
						SpriteRenderer dstSpR = dstCmp as SpriteRenderer;
						dstSpR.sprite = srcSpR.sprite;
					}
					else if (srcCmp is BoxCollider)
					{
						BoxCollider srcBoC = srcCmp as BoxCollider;
						BoxCollider dstBoC = dstCmp as BoxCollider;
						dstBoC.center = srcBoC.center;
						dstBoC.size = srcBoC.size;
						dstBoC.isTrigger = srcBoC.isTrigger;

					}
					else if (srcCmp is Animation)
					{
						{
							Animation srcAnm = srcCmp as Animation;
							Animation dstAnm = dstCmp as Animation;

							// Clips are collected first so the Animation is not changed while it
							// is being enumerated.
							var oldClips = new List<AnimationClip>();
							foreach (AnimationState state in dstAnm)
								oldClips.Add(state.clip);
							foreach (AnimationClip clip in oldClips)
								dstAnm.RemoveClip(clip);

							foreach (AnimationState state in srcAnm)
								dstAnm.AddClip(state.clip, state.clip.name);

							dstAnm.playAutomatically = srcAnm.playAutomatically;
							dstAnm.animatePhysics = srcAnm.animatePhysics;
							dstAnm.cullingType = srcAnm.cullingType;
						}
					}
					else
					{
						copyPropsFields(dstCmp, srcCmp);
					}
					foundDst = true;
					break;
				}
			}
			// Unmatched engine components are destroyed, while unmatched scripts (MonoBehaviour)
			// are kept.
			if (foundDst == false && (dstCmp as MonoBehaviour) == null)
			{
				//remove unnecessary Renders/Colliders/Animations/Lights
				Object.DestroyImmediate(dstCmp);
			}


		}
		//add only missed graphics
		foreach (Component srcCmp in fromComponents)
		{
			// Source components no target component matched are added to the target with their
			// members copied.
			if (!usedComponents.Contains(srcCmp))
			{
				System.Type componentType = srcCmp.GetType();
				Component dstCmp = to.AddComponent(componentType);
				copyPropsFields(dstCmp, srcCmp);
			}
		}
		to.SetActive(true);
	}

	public	static	void		copyPropsFields(object toObj, object fromObj)
	{
		System.Type type = fromObj.GetType();
		// GetFields and GetProperties without binding flags return only public members.
		FieldInfo[] fields = type.GetFields();
		foreach (FieldInfo fi in fields)
		{
			fi.SetValue(toObj, fi.GetValue(fromObj));
		}

		PropertyInfo[] properties = type.GetProperties();
		foreach (PropertyInfo property in properties)
		{
			// Read-only and write-only properties are skipped.
			if (property.CanWrite && property.CanRead)
			{
				property.SetValue(toObj, property.GetValue(fromObj, null), null);
			}
		}
	}

	/// <summary>
	/// Apply Pathfinding properties
	/// </summary>
	/// <param name="bounds">Area</param>
	/// <param name="walkable">Is the area is walkable?</param>
	/// <param name="penalty">Movement penatly, 0 if none</param>
	/// <param name="unit">Was the area occupied by a unit</param>
	public static void ApplyNavArea (Bounds bounds, bool walkable, int penalty = 0, Unit unit = null)
	{
		// Without an active pathfinder there is no grid to update.
		if (AstarPath.active == null) {
			return;
		}
		Pathfinding.GridGraph grid = AstarPath.active.astarData.gridGraph;
		var nodes = grid.GetNodesInArea(bounds); 

		if (nodes == null) { return; }

		foreach (var n in nodes) {
			n.Walkable = walkable;
			// Every node in the bounds gets the same walkability, penalty and unit; passing null
			// clears the unit.
			n.Penalty = (uint)penalty;
			n.unit = unit;
		}
		
		// The node list comes from a pool and goes back to it once the loop ends.
		Pathfinding.Util.ListPool<Pathfinding.GraphNode>.Release(nodes);
	}
	
}
