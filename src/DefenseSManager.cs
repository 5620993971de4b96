using System;
using UnityEngine;

public class DefenseSManager : BattleSManager
{
	[NonSerialized]
	public WaveGenerator generator;
	public SceneScenario tutorial;
	
	protected override void Start ()
	{
		base.Start();
		
		generator = GetComponent<WaveGenerator>();
	}
	
	/// <summary>
	/// Final phase of the battle. Use a separate battle manager if this is not a standard battle.
	/// </summary>
	/// <param name="victory">If enemy forces were neutralized.</param>
	public override void BattleFinal(bool victory)
	{
		// Each won wave pays its reward.
		if (victory) generator.getReward();
		
		if (uManager == null)
		{
				uManager = (DefenseUManager) Static.instance.uManager;
		}
		
		// The tutorial shows only once; when it finishes, winNow ends the battle as a victory
		// whatever the outcome was. This wave's timer stops.
		if (PPlayer.tutorialComplete[TutorialLines.defTutor] == false) {
				StopAllCoroutines();
				PauseCombat();
				PPlayer.tutorialComplete[TutorialLines.defTutor] = true;
				tutorial.subsceneEnd = winNow;
				tutorial.loadScene();
		} else if (generator.finalWave == true || victory == false) {
			base.BattleFinal(victory);
		} else {
				// If waves remain and the player has not lost, the battle pauses and the combat
				// menu is shown again for the next wave; this wave's timer stops.
				StopAllCoroutines();
				PauseCombat();
				StartGame();
		}
		
	}
	protected void winNow(){
			base.BattleFinal(true);
	}
	protected override void Victory()
	{
		if (uManager == null)
		{
				uManager = (DefenseUManager) Static.instance.uManager;
		}
		
		uManager.CommitCasualties();
		param = new SceneParam();
		param.sceneName = "NewCity";
		// finalBattle is reset so the next defence battle starts fresh.
		finalBattle = false; //reset for subsequent visits
		Static.instance.LoadScene(param);
	}
	
	protected override void Defeat()
	{
		if (uManager == null)
		{
				uManager = (DefenseUManager) Static.instance.uManager;
		}
		
		uManager.CommitCasualties();
		param = new SceneParam();
		param.sceneName = "NewCity";
		finalBattle = false; //reset for subsequent visits
		Static.instance.LoadScene(param);
	}
	
	/// <summary>
	/// Start the defense game.
	/// </summary>
	protected override void StartGame()
	{
		// Each call adds another handler, so OnAttackConfirm may run several times per press if
		// this runs more than once.
		GUIManager.instance.onAttackConfirm += OnAttackConfirm;
		GUIManager.instance.ShowCombatMenu(true);
	}

	/// <summary>
	/// When the confirm button is pressed on the cobat menu, start the enemy's turn.
	/// </summary>
	protected override void OnAttackConfirm()
	{
		base.OnAttackConfirm();
		generator.generateMap();
		
		ResumeCombat();
	}
	
}
