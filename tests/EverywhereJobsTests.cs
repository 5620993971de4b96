using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Scene changes, saved scenarios, camera, taps, settings, quit, dialogs and the city tutorial.</summary>
public class EverywhereJobsTests : HostTest
{
	static readonly string[] toExplore = { tapPortal, "click InteractButton", "click Level1", "click Level1" };

	static string Tappable(string screen) { return screen.Substring(screen.IndexOf("tappable:")); }

	[Fact]
	public void CloudsCarryThePlayerToAnIslandBattleAndBackToTheLastIslandOnAnEmptyName()
	{
		Do(toExplore);
		Assert.Matches("^scene NewCity, time [\\d.]+s, clouds closing", Screen());
		string island = Do("wait 2", "screen");
		Assert.StartsWith("scene ExploreNextGen", island);
		Assert.Contains("clouds opening", island);
		Match enemy = Regex.Match(island, @"  Enemy at \(([-\d.]+), ([-\d.]+)\)");
		Do("tap " + enemy.Groups[1].Value + " " + enemy.Groups[2].Value, "wait 5");
		Assert.StartsWith("scene BattleNextGen", Screen());
		// Retreat loads a scene with no name: the last island.
		Assert.StartsWith("scene ExploreNextGen", Do("click RetreatButton", "wait 5", "screen"));
		Assert.Equal("ExploreNextGen", Static.instance.Player.lastExploreScene);
		Assert.StartsWith("scene NewCity", Do("click GoHomeButton", "wait 5", "screen"));
		NoErrors();
	}

	[Fact]
	public void AnIslandLeftForHomeIsRestoredOnReturn()
	{
		Do(toExplore);
		string before = Tappable(Do("wait 4", "screen"));
		Do("click GoHomeButton", "wait 4");
		Assert.True(PPlayer.savedScenarios["Explore_0_1"] is PExploreScenario);
		string after = ToIsland();
		Assert.StartsWith("scene ExploreNextGen", after);
		Assert.Equal(before, Tappable(after));
		NoErrors();
	}

	[Fact]
	public void CameraPansZoomsFocusesAndStaysWithinTheCityBounds()
	{
		Assert.Contains("camera on (0, 0), size 6.0", Screen());
		Assert.Contains("camera on (6, 0)", Do("drag 3 -4 -3 -4", "screen"));
		Assert.Contains("size 4.", Do("wheel 0.3", "screen"));
		Assert.Contains("camera on (-0.5, -6.5)", Do("tap -0.5 -6.5", "screen"));
		// Dragged far off, the camera eases back to the corner of the bounds (half the grid of 58 x 58 nodes around the islands).
		Do("drag 10 -10 -30 30", "wait 8");
		Assert.Contains("camera on (14, -14.5)", Screen());
		NoErrors();
	}

	[Fact]
	public void ADragAfterATapOnEmptyGroundPansTheCamera()
	{
		// The finger rests a frame between them, so a hold routine that outlived the tap would still run.
		Assert.Contains("camera on (6, 0)", Do("tap 6 2", "wait 0.0625", "drag 6 2 0 2", "screen"));
		NoErrors();
	}

	[Fact]
	public void AFingerHeldStillThenLiftedForAFrameAndPutDownAgainPans()
	{
		// Held past the hold time the touch ends as a tap; the next touch on the same spot drags the ground along.
		// The finger is held one frame longer the second time, so the lift falls on either frame of a hold routine's step.
		for (int extra = 0; extra < 2; extra++)
		{
			Vector3 start = GameCamera.instance.transform.position, from = Camera.main.WorldToScreenPoint(new Vector3(6, 0, 2));
			Vector3 to = Camera.main.WorldToScreenPoint(new Vector3(0, 0, 2));
			Input.SetMouse(from, true);
			Engine.Run(0.5f + extra * Engine.frameTime);
			Input.SetMouse(from, false);
			Engine.Frame();
			for (int i = 0; i <= 10; i++)
			{
				Input.SetMouse(Vector3.Lerp(from, to, i / 10f), true);
				Engine.Frame();
			}
			Input.SetMouse(to, false);
			Engine.Run(0.5f);
			Assert.InRange((GameCamera.instance.transform.position - start).magnitude, 5, 7);
		}
		NoErrors();
	}

	[Fact]
	public void ZoomSlidesBackInsideItsLimitsAndAShakeLeavesTheCameraWhereItWas()
	{
		// The wheel reaches zoom 0 (size 3), and the zoom slides back to 0.2 (size 4.2).
		Assert.Contains("size 4.2", Do("wheel 5", "wait 3", "screen"));
		Assert.Contains("size 7.8", Do("wheel -5", "wait 3", "screen"));
		Vector3 still = GameCamera.instance.transform.position;
		GameCamera.SetCameraShake(30, true);
		Engine.Run(0.25f);
		Assert.NotEqual(still, GameCamera.instance.transform.position);
		Engine.Run(10f);
		Assert.True((still - GameCamera.instance.transform.position).magnitude < 0.05f);
	}

	[Fact]
	public void ATapReachesOnlyTheBuildingUnderItAndATapOnNothingDeselects()
	{
		string mine = Do("tap -0.5 -6.5", "screen");
		Assert.Contains("Title \"Mine_Gold_name, level 1\"", mine);
		Assert.Single(Regex.Matches(mine, "_name, level"));
		Assert.DoesNotContain("_name, level", Do("tap 6 2", "screen"));
		NoErrors();
	}

	[Fact]
	public void SoundAndMusicSettingsAreKeptAfterARestart()
	{
		Do("click SettingsButton");
		Assert.Equal(2, Regex.Matches(Screen(), "gui_settings_on").Count);
		Assert.Contains("Label \"gui_settings_off\"", Do("click SFXButton", "screen"));
		Assert.Equal(0, AudioController.categoryVolumes["SFX"]);
		Do("click SettingsCloseButton");
		Engine.Reset();
		PlayerPrefs.Reload();
		Host.Start(Engine.resourcesPath);
		Assert.Equal(0, AudioController.categoryVolumes["SFX"]);
		Assert.Equal(1, AudioController.categoryVolumes["Music"]);
		string settings = Do("click SettingsButton", "screen");
		Assert.Contains("SFXButton]\n    Label \"gui_settings_off\"", settings);
		Assert.Contains("MusicButton]\n    Label \"gui_settings_on\"", settings);
		NoErrors();
	}

	static string Speaker(string side) { return Object.FindObjectsOfType<UI2DSprite>().First(s => s.name == side + "Character").sprite2D.name; }

	[Fact]
	public void DialogsOfTwoSpeakersAHighlightThatLocksTheInterfaceAndACinematicWalk()
	{
		WinTheNextIsland();
		Assert.Contains("Text \"tutor_hire_0\"", Screen());
		Assert.Equal("Champion", Speaker("Left"));
		Assert.Equal("Enchantress", Speaker("Right"));
		// The text is typed letter by letter; a tap on the dialog goes on.
		string typing = Regex.Match(Do("click DialogBackground", "screen"), "Text \"(.*)\"").Groups[1].Value;
		Assert.True(typing.Length < "tutor_hire_1".Length && "tutor_hire_1".StartsWith(typing), typing);
		Assert.Contains("Text \"tutor_hire_1\"", Do("wait 1", "screen"));
		// The barrack is pointed at: only it takes a tap.
		Assert.DoesNotContain("Title \"", Do("click DialogBackground", "tap 0 0", "screen"));
		Assert.Contains("Text \"tutor_hi", Do(tapBarrack, "screen"));
		// Its interact button is highlighted: the rest of the interface is locked until it is pressed.
		string locked = Do("wait 1", "click DialogBackground", "screen");
		Assert.Contains("[InteractButton]", locked);
		Assert.DoesNotContain("[ShopButton]", locked);
		Assert.Equal("nothing to click named ShopButton\n", Do("click ShopButton"));
		Assert.Contains("[ShopButton]", Do("click InteractButton", "screen"));
		Do("wait 1", "click DialogBackground", "click Portrait", "wait 1", "click DialogBackground");
		// The defence line: the guide walks, jumps, turns to face, and hides.
		Transform guide = Object.FindObjectsOfType<Attacker>().First(a => a.name == "Guide").transform;
		Do("wait 1", "click DialogBackground");
		Assert.Contains("Guide level 1 at (-0.", Screen());
		Assert.True(guide.localScale.x < 0);
		Assert.Contains("Guide level 1 at (1.5, 1.5)", Do("wait 3", "screen"));
		Assert.True(guide.localScale.x > 0);
		Assert.DoesNotContain("Guide", Do("wait 1", "click DialogBackground", "screen"));
		NoErrors();
	}

	[Fact]
	public void TheCityTutorialWaitsForProgressThenLeadsIntoTheFirstDefence()
	{
		// The plain start leaves the city playable: no dialog, nothing locked.
		Assert.DoesNotContain("DialogBackground", Screen());
		Assert.Contains("(ShopMenu on)", Do("click ShopButton", "screen"));
		Do("click CloseButton");
		WinTheNextIsland();
		Do("wait 1", "click DialogBackground", "click DialogBackground", tapBarrack, "wait 1", "click DialogBackground",
			"click InteractButton", "wait 1", "click DialogBackground", "click Portrait", "wait 1", "click DialogBackground");
		Assert.True(PPlayer.tutorialComplete[TutorialLines.hireUnits]);
		Assert.Contains("Text \"tutor_def_0\"", Screen());
		// The first line's barrack tap and buttons no longer play its steps.
		Assert.Contains("Text \"tutor_def_0\"", Do(tapBarrack, "click InteractButton", "click Portrait", "screen"));
		Do("click CloseButton", "click DialogBackground", "wait 4", "click DialogBackground", "wait 4");
		Assert.StartsWith("scene DefenseScene", Screen());
		Assert.False(PPlayer.tutorialComplete[TutorialLines.defTutor]);
		NoErrors();
	}

	[Fact]
	public void ABuildingBuildStepWaitsForItsOwnBuilding()
	{
		var marker = new GameObject("Marker");
		marker.SetActive(false);
		var scenario = new GameObject("Scenario").AddComponent<SceneScenario>();
		scenario.ids.Add(0);
		scenario.acts.Add(new SceneAction { actor = marker, action = CinematicAction.spawn, focusIt = false,
			triggers = new System.Collections.Generic.List<ScenarioTrigger> { new ScenarioTrigger { type = TriggerType.buildingBuild, buildingID = ID.Store_Gold } } });
		scenario.loadScene();
		Do("tap 0 0", "click InteractButton", "click UpgradeButton", "click FinishNowButton", "click BuyButton", "click CloseButton");
		Assert.False(marker.activeSelf);
		Do("tap -6.5 -0.5", "click InfoButton", "click UpgradeButton", "click FinishNowButton", "click BuyButton");
		Assert.True(marker.activeSelf);
	}

	[Fact]
	public void AScenarioEndedEarlyLeavesNoStepWaitingToPlay()
	{
		// Step 0 waits for the gold store's upgrade or 1 s; the scenario is ended before either, on its last step.
		var skipped = new GameObject("Skipped");
		var last = new GameObject("Last");
		skipped.SetActive(false);
		last.SetActive(false);
		var scenario = new GameObject("Scenario").AddComponent<SceneScenario>();
		scenario.ids.AddRange(new[] { 0, 1 });
		scenario.acts.Add(new SceneAction { id = 0, actor = skipped, action = CinematicAction.spawn, focusIt = false,
			triggers = new System.Collections.Generic.List<ScenarioTrigger> { new ScenarioTrigger { type = TriggerType.buildingBuild, buildingID = ID.Store_Gold },
				new ScenarioTrigger { type = TriggerType.timeSkip, trigValue = 1 } } });
		scenario.acts.Add(new SceneAction { id = 1, actor = last, action = CinematicAction.spawn, focusIt = false, triggers = new System.Collections.Generic.List<ScenarioTrigger>() });
		scenario.loadScene();
		scenario.forceEnd();
		Assert.True(last.activeSelf);
		Do("wait 2");
		Assert.False(skipped.activeSelf);
		Do("tap 0 0", "click InteractButton", "click UpgradeButton", "click FinishNowButton", "click BuyButton", "click CloseButton",
			"tap -6.5 -0.5", "click InfoButton", "click UpgradeButton", "click FinishNowButton", "click BuyButton");
		Assert.Contains("StoreGold level 2", Screen());
		Assert.False(skipped.activeSelf);
		NoErrors();
	}

	[Fact]
	public void EscapeAsksCancelKeepsPlayingAndConfirmQuits()
	{
		Assert.Contains("Description \"gui_townreturnconfirm_description\"", Do("key Escape", "screen"));
		Assert.DoesNotContain("gui_townreturnconfirm", Do("click ConfirmCancelButton", "screen"));
		Assert.False(Engine.quitRequested);
		Assert.Equal("quit\n", Do("key Escape", "click ConfirmButton"));
		NoErrors();
	}
}
