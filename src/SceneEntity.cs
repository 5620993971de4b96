/*
 * Defines scenario steps. SceneBasic holds a step's id, triggers and parent SceneScenario. Its
 * play may freeze units and then undoes the trigger subscriptions. Its imDone restores the GUI,
 * units and camera on a subFinal step outside a nonStop scenario, then reports stepEnded to the
 * parent. SceneTalk opens a dialog, TutorialStep adds a highlighted tap region, and SceneFocus
 * moves the camera and finishes at once.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SceneBasic
{
	public int id = 0;
	public List<ScenarioTrigger> triggers;
	public bool subFinal = false;
	public bool waitForIt = true;
	[System.NonSerialized]
	public SceneScenario parent;

	/// <summary>
	/// Reverses the highlights, tap and build subscriptions a step's triggers set up.
	/// </summary>
	public void undoTriggers()
	{
		for (int i = 0; i < triggers.Count; ++i)
		{
			if (triggers[i].type == TriggerType.faceButton)
			{
				GUIManager.TurnOffLastHighlight();
			}
			else if (triggers[i].type == TriggerType.buildingTap)
			{
				GUIManager.BuildingToggleHighlight(ID.None);
			}
			else if (triggers[i].type == TriggerType.objectUse)
			{
				var loot = triggers[i].target.GetComponent<Loot>();
				if (loot != null)
				{
					loot.tapped -= play;
				}
				var altar = triggers[i].target.GetComponent<Altar>();
				if (altar != null)
				{
					altar.tapped -= play;
				}
			}
			else if (triggers[i].type == TriggerType.buildingBuild)
			{
				Production.onBuildingUpgradeDone -= play;
			}
		}
	}

	/// <summary>
	/// This is the handler form for events that pass an int; the value is ignored and the step
	/// simply plays.
	/// </summary>
	public virtual void play(int dummy)
	{
		play();
	}

	public virtual void play(PBuilding building)
	{
		// A step with no trigger list ignores building completions.
		if (triggers != null)
		{
			foreach (var item in triggers)
			{
				// Only the trigger matching the finished building unsubscribes, clears the
				// highlight and plays the step.
				if (item.type == TriggerType.buildingBuild && (int)item.buildingID == building.data.getID())
				{
					Production.onBuildingUpgradeDone -= play;
					GUIManager.BuildingToggleHighlight(ID.None);
					play();
				}
			}
		}
	}

	public virtual void play()
	{
		// Units freeze for a negative id, or for the parent's current step when the scenario is
		// not nonStop. For example, with currentStep 3 and nonStop false, id 3 stops units and id
		// 4 does not.
		if (this.id < 0 || (this.parent != null && !this.parent.nonStop && this.id == this.parent.currentStep))
		{
			Static.instance.uManager.stopAllUnits();
		}
		undoTriggers();
	}
	
	public virtual void imDone()
	{
		Static.instance.MainCamera.clickableObject = null;

		if (subFinal)
		{
			// not subscenario end
			if (this.parent == null || !this.parent.nonStop)
			{
				GUIManager.instance.HideDialogMenu();
				Static.instance.uManager.playAllUnits();
				// In exploration the camera returns to the main hero marker; elsewhere any camera
				// target is released.
				if (Static.instance.sManager.GetType() == typeof(ExploreSManager))
				{
					Static.instance.MainCamera.target = (Static.instance.sManager as ExploreSManager).mainHeroMarker;
				}
				else if (Static.instance.MainCamera.target != null)
				{
					Static.instance.MainCamera.target = null;
				}
			}
		}

		// inform parent scenario than step is done, if parent exist
		if (this.parent != null)
		{
			this.parent.stepEnded(this.id);
		}
	}
}

// ------- CHILD CLASSES

[System.Serializable]
public class SceneTalk : SceneBasic
{
	public Sprite leftChar;
	public Sprite rightChar;
	public DialogTail tail;

	public override void play()
	{
		base.play();

		string key;
		if (this.parent != null)
		{
			// With dialogPrefix "intro" and id 2 the key is "intro_2". Without a parent, the scene
			// scenario's prefix is followed by "s", giving "intros2".
			key = this.parent.dialogPrefix + "_" + this.id;
		}
		else if (Static.instance.sScenario != null)
		{
			key = Static.instance.sScenario.dialogPrefix + "s" + this.id;
		}
		else
		{
			// With neither scenario there is no key, so no dialog opens and this method never
			// calls imDone.
			return;
		}
		GUIManager.instance.ShowDialogMenu();

		// The exact-type checks leave completion to subclasses. A waiting SceneTalk finishes
		// through the dialog callback, a non-waiting one finishes at once, and TutorialStep
		// decides in its own play.
		if (this.waitForIt && this.GetType() == typeof(SceneTalk))
		{
			GUIManager.instance.SetDialogMenu(leftChar, rightChar, " ", key, tail, null, imDone);
		}
		else
		{
			GUIManager.instance.SetDialogMenu(leftChar, rightChar, " ", key, tail);
			if (this.GetType() == typeof(SceneTalk))
			{
				imDone();
			}
		}
	}
}

[System.Serializable]
public class TutorialStep : SceneTalk
{
	public Transform tapMarker;
	public Vector2 markerSize;

	public override void play()
	{
		base.play();
		// tapMarker is required here, because the highlighted region is centred on its position.
		HighLighting.setRegion(tapMarker.position, markerSize);

		if (this.waitForIt)
		{
			GUIManager.instance.SetDialogTapListener(GUIManager.instance.HideDialogMenu);
			Static.instance.uManager.playAllUnits();
			// A tap on the highlighted region finishes the step.
			HighLighting.OnClick = imDone;

			for (int i = 0; i < triggers.Count; ++i)
			{
				if (triggers[i].type == TriggerType.faceButton)
				{
					// The first Tap or Barrack face-button trigger also lets the next barracks or
					// hero boat spawn finish the step, and the camera follows the marker.
					if (triggers[i].button == GUIManager.TutorialButton.Tap || triggers[i].button == GUIManager.TutorialButton.Barrack)
					{
						Spawner.onBarracksSpawn += imDone;
						Static.instance.MainCamera.target = tapMarker;
						break;
					}
				}
			}
		}
		else
		{
			imDone();
		}
	}

	public override void imDone()
	{
		HighLighting.turnOff();
		// This removes the single spawn subscription that play may have added, so a later spawn
		// does not finish the step twice.
		for (int i = triggers.Count - 1; i >= 0; i--)
		{
			if (triggers[i].type == TriggerType.faceButton)
			{
				if (triggers[i].button == GUIManager.TutorialButton.Tap || triggers[i].button == GUIManager.TutorialButton.Barrack)
				{
					Spawner.onBarracksSpawn -= imDone;
					break;
				}
			}
		}
		base.imDone();
	}
}

[System.Serializable]
public class SceneFocus : SceneBasic
{
	public Transform target;

	public override void play()
	{
		base.play();

		// The camera target changes and the step ends in the same call, without waiting for the
		// camera.
		Static.instance.MainCamera.target = target;
		imDone();
	}
}
