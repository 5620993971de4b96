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
