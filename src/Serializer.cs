using UnityEngine;

/// <summary>
/// Held by Static; it has no behaviour of its own.
/// </summary>
public class Serializer : MonoBehaviour
{
}
