/*
 * Base component giving each list item an index, assigned by lists and by the subclasses' Set
 * methods.
 */
using UnityEngine;

public class GUIItem : MonoBehaviour
{
    [HideInInspector] public int index;
}
