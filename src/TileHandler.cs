using UnityEngine;

/// <summary>
/// Held by BattleSManager; it has no behaviour of its own.
/// </summary>
public class TileHandler : MonoBehaviour
{
}
