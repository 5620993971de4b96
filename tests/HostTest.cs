using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Base of the job tests: each starts the game through the host, as a player does, and plays
/// typed commands. Settings go to a file of the test's own.</summary>
public abstract class HostTest : IDisposable
{
	readonly string prefs = Path.GetTempFileName();

	protected HostTest()
	{
		File.Delete(prefs);
		PlayerPrefs.path = prefs;
		PlayerPrefs.Reload();
		Debug.quiet = true;
		Debug.errors.Clear();
		// As in a fresh process, the game's static events (Production.onTick, onUnitPop...) start empty:
		// the last test's destroyed windows must not hear this game.
		foreach (var f in typeof(Production).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
			.SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			.Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && !f.IsLiteral))
			f.SetValue(null, null);
		Host.Start(Path.Combine(Path.GetDirectoryName(Source()), "..", "src", "Resources"));
	}

	static string Source([System.Runtime.CompilerServices.CallerFilePath] string file = null) { return file; }

	/// <summary>Runs the commands and returns what the last one printed.</summary>
	protected string Do(params string[] commands)
	{
		string output = "";
		foreach (string c in commands) output = Host.Run(c);
		return output;
	}

	protected string Screen() { return Host.Run("screen"); }

	/// <summary>A tap on the portal, where the default city has it.</summary>
	protected const string tapPortal = "tap 6.5 -0.5";

	protected static string Tap(Vector3 p) { return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.z); }

	/// <summary>Where the screen lists the n-th tappable of that name: "tap x z".</summary>
	protected static string TapOn(string screen, string name, int n = 0)
	{
		Match at = Regex.Matches(screen, "  " + Regex.Escape(name) + @" at \(([-\d.]+), ([-\d.]+)\)")[n];
		return "tap " + at.Groups[1].Value + " " + at.Groups[2].Value;
	}

	/// <summary>From the city through the portal's episode map to the next island (its node unlocked for
	/// tokens on the first visit); a new island's map is made from the clock.</summary>
	protected string ToIsland()
	{
		Do(tapPortal, "click InteractButton", "click Level1");
		if (Application.loadedLevelName == "NewCity" && !(CloudsTransition.inst && CloudsTransition.inst.isPlaying)) Do("click Level1");
		return Do("wait 4", "screen");
	}

	/// <summary>Taps the island's enemy of that name (n-th guard, or the boss); once its battle's scene is
	/// there, fixes the dice that its map is made with.</summary>
	protected string ToBattle(int seed, string enemy = "Enemy", int n = 0)
	{
		Do(TapOn(Screen(), enemy, n));
		while (Application.loadedLevelName != "BattleNextGen") Engine.Frame();
		UnityEngine.Random.seed = seed;
		return Do("wait 3", "screen");
	}

	protected static Unit FindUnit(string name) { return Static.instance.uManager.getAllUnits().Find(u => u && u.name == name); }

	/// <summary>A tap on the battle's water east of the defenders' camp, the given cells beyond its shore.</summary>
	protected static string TapWater(float beyond = 1)
	{
		Vector3 p = FindUnit("OrcCamp").transform.position;
		RaycastHit hit;
		while (Physics.Raycast(new Ray(p + Vector3.up * 10, Vector3.down), out hit, 20, LayersManager.groundMask)) p.x += 1;
		return Tap(p + Vector3.right * beyond);
	}

	/// <summary>Starts the combat and lands the barrack's troops, then the hero (beyond the first boat), by the camp.</summary>
	protected string Attack()
	{
		Do("click StartButton", "click Barracks/CombatIcon 0/SelectButton", TapWater());
		return Do("click Heroes/CombatIcon 0/SelectButton", TapWater(6), "screen");
	}

	protected string WaitForResult(int seconds = 100)
	{
		for (int i = 0; i < seconds && !GUIManager.inCombatFinal; i++) Do("wait 1");
		return Screen();
	}

	protected void NoErrors() { Assert.Empty(Debug.errors); }

	public virtual void Dispose()
	{
		Engine.Reset();
		File.Delete(prefs);
	}
}
