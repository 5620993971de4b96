using UnityEngine;

/// <summary>
/// Held by GUIDispatcher; it has no behaviour of its own.
/// </summary>
public class LSTUnits : MonoBehaviour
{
}
