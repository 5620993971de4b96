using UnityEngine;

/// <summary>
/// Marks the building selection menu; GUIManager only keeps a reference to it.
/// </summary>
public class BuildingSelectionMenu : MonoBehaviour
{
}
