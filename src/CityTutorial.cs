/*
 * Starts the first tutorial line that is not yet marked complete and whose minProgress the player
 * has reached. It sets itself as that scenario's subsceneEnd, so the next eligible line is tried
 * when the scenario ends. Lines passed over get currentStep set to int.MaxValue, and once no line
 * qualifies the object destroys itself.
 */
using UnityEngine;

public class CityTutorial : MonoBehaviour
{
	[System.Serializable]
	public class TutorialLine
	{
		public TutorialLines ID;
		public SceneScenario scenario;
		public Vector2 minProgress = Vector2.zero;
	}

	public TutorialLine[] steps;

	void Start()
	{
		tryStep();
	}

	void tryStep()
	{
		if (GUIManager.instance != null)
		{
			Static.instance.MainCamera.clickableObject = null;
			GUIManager.instance.ToggleGUI(true);
			GUIManager.instance.DeselectCurrentBuilding();
		}

		for (int i = 0; i < steps.Length; ++i)
		{
			// Unseen IDs are stored as incomplete so that the dictionary read below cannot miss.
			if (!PPlayer.tutorialComplete.ContainsKey(steps[i].ID))
			{
				PPlayer.tutorialComplete[steps[i].ID] = false;
			}
			if (!PPlayer.tutorialComplete[steps[i].ID] && Player.checkProgress(steps[i].minProgress))
			{
				steps[i].scenario.ttrLine = steps[i].ID;
				steps[i].scenario.subsceneEnd = tryStep;
				steps[i].scenario.loadScene();
				return;
			}
			else
			{
				steps[i].scenario.currentStep = int.MaxValue;
			}
		}
		Object.Destroy(gameObject);
		Object.Destroy(this);
	}
}
