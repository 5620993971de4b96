using System;
using System.IO;
using System.Linq;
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

	protected void NoErrors() { Assert.Empty(Debug.errors); }

	public virtual void Dispose()
	{
		Engine.Reset();
		File.Delete(prefs);
	}
}
