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
		NewGame();
	}

	/// <summary>Starts a new game, as a fresh process does.</summary>
	protected void NewGame()
	{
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

	/// <summary>Game time for the clocks, in long frames (nothing but the clocks matters then).</summary>
	protected void WaitLong(float seconds)
	{
		float frame = Engine.frameTime;
		Engine.frameTime = 10;
		try { Do("wait " + seconds); } finally { Engine.frameTime = frame; }
	}

	/// <summary>Taps on the portal and the barrack, where the default city has them.</summary>
	protected const string tapPortal = "tap -0.5 -3.5", tapBarrack = "tap -3.5 -0.5";

	protected static string Tap(Vector3 p) { return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.z); }

	/// <summary>Where the screen lists the n-th tappable of that name.</summary>
	protected static Vector3 PointOf(string screen, string name, int n = 0)
	{
		Match at = Regex.Matches(screen, "  " + Regex.Escape(name) + @" at \(([-\d.]+), ([-\d.]+)\)")[n];
		return new Vector3(float.Parse(at.Groups[1].Value, CultureInfo.InvariantCulture), 0, float.Parse(at.Groups[2].Value, CultureInfo.InvariantCulture));
	}

	protected static string TapOn(string screen, string name, int n = 0) { return Tap(PointOf(screen, name, n)); }

	/// <summary>Where the screen lists the units whose names match: (x, 0, z) each.</summary>
	protected static Vector3[] Positions(string screen, string names)
	{
		return Regex.Matches(screen, "^  (" + names + ") level \\d+ at \\(([-\\d.]+), ([-\\d.]+)\\)", RegexOptions.Multiline).Cast<Match>()
			.Select(m => new Vector3(float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), 0, float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture))).ToArray();
	}

	/// <summary>From the city through the portal's episode map to the next island (its node unlocked for
	/// tokens on the first visit); a new island's map is made from the clock.</summary>
	protected string ToIsland(int level = 1)
	{
		Do(tapPortal, "click InteractButton", "click Level" + level);
		if (!CloudsTransition.inst.isPlaying) Do("click Level" + level);
		return Do("wait 4", "screen");
	}

	/// <summary>Whether a tap reaches the tappable on that ground point: only what lies in front of the camera (the
	/// whole of a tappable's box, past the near plane) takes taps.</summary>
	protected static bool InFront(Vector3 p) { return Camera.main.WorldToScreenPoint(p).z > 2; }

	/// <summary>The next island (or the one that the given way from the start reaches), whose map is made from the
	/// clock: a new game makes a new island until its map (its screen) fits.</summary>
	protected string ToIslandWhere(Func<string, bool> fits, Func<string> way = null)
	{
		way = way ?? (() => ToIsland());
		string s = way();
		for (int i = 0; i < 100 && !fits(s); i++) { NewGame(); s = way(); }
		Assert.True(fits(s));
		return s;
	}

	/// <summary>Taps the island's enemy of that name (n-th guard, or the boss); once its battle's scene is
	/// there, fixes the dice that its map is made with.</summary>
	protected string ToBattle(int seed, string enemy = "Enemy", int n = 0)
	{
		Do(TapOn(Screen(), enemy, n));
		for (int i = 0; i < 1000 && Application.loadedLevelName != "BattleNextGen"; i++) Engine.Frame();
		Assert.Equal("BattleNextGen", Application.loadedLevelName);
		UnityEngine.Random.seed = seed;
		return Do("wait 3", "screen");
	}

	protected static Unit FindUnit(string name) { return Static.instance.uManager.getAllUnits().Find(u => u && u.name == name); }

	/// <summary>Whether ground lies under the point.</summary>
	protected static bool HasGround(Vector3 p)
	{
		RaycastHit hit;
		return Physics.Raycast(new Ray(p + Vector3.up * 10, Vector3.down), out hit, 20, LayersManager.groundMask);
	}

	/// <summary>A tap on the battle's water east of the defenders' camp, the given cells beyond its shore.</summary>
	protected static string TapWater(float beyond = 1)
	{
		Vector3 p = FindUnit("OrcCamp").transform.position;
		while (HasGround(p)) p.x += 1;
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

	/// <summary>Wins the next island's final battle (its boss takes a tap from anywhere on the island) and
	/// comes home with the episode's progress: the city tutorial's next lines start.</summary>
	protected void WinTheNextIsland()
	{
		ToIslandWhere(s => InFront(PointOf(s, "Boss")));
		ToBattle(12, "Boss");
		Attack();
		Assert.Contains("Victory \"Victory\"", WaitForResult());
		Do("click ContinueButton", "wait 4");
	}

	/// <summary>After the first island, the city tutorial's lines (hire a unit, then the defence) lead into the
	/// first town defence.</summary>
	protected void ToTheFirstDefence()
	{
		WinTheNextIsland();
		Do("wait 1", "click DialogBackground", "click DialogBackground", tapBarrack, "wait 1", "click DialogBackground",
			"click InteractButton", "wait 1", "click DialogBackground", "click Portrait", "wait 1", "click DialogBackground",
			"click CloseButton", "click DialogBackground", "wait 4", "click DialogBackground", "wait 4");
	}

	/// <summary>Starts the next wave and plays until it is over: the combat menu (no timer) or the result is back.</summary>
	protected string PlayWave()
	{
		Do("click StartButton");
		string s;
		do s = Do("wait 5", "screen"); while (s.Contains("Timer \"") && !s.Contains("(CombatFinal on)"));
		return s;
	}

	/// <summary>Wins the first defence, its tutorial read: back home, the portal offers the defence.</summary>
	protected void WinTheFirstDefence()
	{
		ToTheFirstDefence();
		PlayWave();
		Do("click DialogBackground", "wait 1", "click DialogBackground", "wait 3", "click ContinueButton", "wait 3");
	}

	protected void NoErrors() { Assert.Empty(Debug.errors); }

	public virtual void Dispose()
	{
		Engine.Reset();
		File.Delete(prefs);
	}
}
