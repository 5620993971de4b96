/*
 * Switches UI modes; entering explore mode hides the units list object.
 */
using UnityEngine;

public class GUIDispatcher : MonoBehaviour
{
    public LSTUnits UnitsList;

	void Awake() { }
	public void openBattleInterface()
	{
	}

	public void openExploreInterface()
	{
		UnitsList.gameObject.SetActive(false);
	}
}
