// The start: does the host program's part (what the Unity player does for the game): sets the assets
// folder, builds each scene's manager objects when the game loads that scene, runs frames and turns the
// typed commands of a player (or a piped script) into input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
	/// <summary>Game time that runs after each action, so that what it starts (tweens, walks) shows.</summary>
	const float settle = 0.5f;

	public static void Main(string[] args)
	{
		Start(args.Length > 0 ? args[0] : null);
		string line;
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
		{
			Console.Write(Run(line));
			Console.Out.Flush();
		}
	}

	/// <summary>Starts the game into the city, as the player's first scene.</summary>
	public static void Start(string resourcesPath = null)
	{
		Engine.Reset();
		Engine.resourcesPath = resourcesPath ?? FindResources();
		Engine.sceneBuilder = BuildScene;
		Engine.LoadFirstScene("NewCity");
		Engine.Run(settle);
	}

	static string FindResources()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			for (string dir = start; dir != null; dir = System.IO.Path.GetDirectoryName(dir))
				if (Directory.Exists(System.IO.Path.Combine(dir, "src", "Resources"))) return System.IO.Path.Combine(dir, "src", "Resources");
		return System.IO.Path.Combine("src", "Resources");
	}

	/// <summary>The manager objects each scene holds, as prefabs.</summary>
	static readonly Dictionary<string, string> managers = new Dictionary<string, string>
	{
		{ "NewCity", "Prefabs/Managers/City" }, { "ExploreNextGen", "Prefabs/Managers/Explore" },
		{ "BattleNextGen", "Prefabs/Managers/Battle" }, { "DefenseScene", "Prefabs/Managers/Defense" },
	};

	/// <summary>Each scene holds the Static root (kept across scenes) and its own managers.</summary>
	static void BuildScene(string name)
	{
		if (!Static.instance) Object.Instantiate(Resources.Load("Prefabs/Static"));
		Object.Instantiate(Resources.Load(managers[name])).name = name;
	}

	/// <summary>Runs one typed command and returns what it prints.</summary>
	public static string Run(string line)
	{
		string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0) return "";
		int errors = Debug.errors.Count;
		string output = "";
		try
		{
			switch (a[0])
			{
				case "tap": Tap(Ground(a, 1)); break;
				case "click": output = Click(string.Join(" ", a.Skip(1))); break;
				case "drag": Drag(Ground(a, 1), Ground(a, 3)); break;
				case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); Engine.Run(settle); break;
				case "wheel": Input.SetAxis("Mouse ScrollWheel", float.Parse(a[1], CultureInfo.InvariantCulture)); Engine.Run(settle); break;
				case "wait": Engine.Run(float.Parse(a[1], CultureInfo.InvariantCulture)); break;
				case "screen": output = Screen(); break;
				case "quit": Engine.quitRequested = true; break;
				default: output = "unknown command: " + a[0] + " (tap X Z, click NAME, drag X1 Z1 X2 Z2, key KEY, wheel AMOUNT, wait SECONDS, screen, quit)\n"; break;
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			output = "bad command: " + line + "\n";
		}
		for (int i = errors; i < Debug.errors.Count; i++) output += "error: " + Debug.errors[i].Split('\n')[0] + "\n";
		if (Engine.quitRequested) output += "quit\n";
		return output;
	}

	static Vector3 Ground(string[] a, int i)
	{
		return new Vector3(float.Parse(a[i], CultureInfo.InvariantCulture), 0, float.Parse(a[i + 1], CultureInfo.InvariantCulture));
	}

	static Vector3 ToScreen(Vector3 ground) { return Camera.main.WorldToScreenPoint(ground); }

	/// <summary>A touch on a ground point, held for a frame: the camera's own code raycasts and sends OnTap.</summary>
	static void Tap(Vector3 ground)
	{
		Vector3 p = ToScreen(ground);
		Input.SetMouse(p, true);
		Engine.Frame();
		Input.SetMouse(p, false);
		Engine.Run(settle);
	}

	static void Drag(Vector3 from, Vector3 to)
	{
		Vector3 a = ToScreen(from), b = ToScreen(to);
		const int steps = 10;
		for (int i = 0; i <= steps; i++)
		{
			Input.SetMouse(Vector3.Lerp(a, b, i / (float)steps), true);
			Engine.Frame();
		}
		Input.SetMouse(b, false);
		Engine.Run(settle);
	}

	/// <summary>An interface click on the active GUI object of that name or path, as NGUI's camera delivers it.</summary>
	static string Click(string name)
	{
		GameObject target = FindGui(name);
		if (target == null) return "nothing to click named " + name + "\n";
		UICamera.hoveredObject = target;
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		Engine.Frame();
		UICamera.hoveredObject = null;
		Engine.Run(settle);
		return "";
	}

	static GameObject FindGui(string name)
	{
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			if (go.layer != LayersManager.guiLayer) continue;
			string path = PathOf(go.transform);
			if (go.name == name || path.EndsWith("/" + name)) return go;
		}
		return null;
	}

	static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

	// ---- screen ----

	/// <summary>What a player sees: the scene, the open interface with its texts and buttons, the resources,
	/// and each building and unit.</summary>
	public static string Screen()
	{
		var s = new StringBuilder();
		s.AppendFormat("scene {0}, time {1:0.0}s{2}\n", Application.loadedLevelName, Time.time,
			CloudsTransition.inst && CloudsTransition.inst.isPlaying ? (CloudsTransition.inst.isIntermStep ? ", clouds opening" : ", clouds closing") : "");
		Camera cam = Camera.main;
		s.AppendFormat(CultureInfo.InvariantCulture, "camera on {0}, size {1:0.0}\n", Flat(cam.transform.position + 50 * cam.transform.forward), cam.orthographicSize);
		s.Append("resources:");
		foreach (var r in PPlayer.resources)
		{
			int limit;
			s.AppendFormat(" {0} {1}", r.Key, r.Value);
			if (Production.resourceLimits != null && Production.resourceLimits.TryGetValue(r.Key, out limit) && limit < int.MaxValue) s.Append("/" + limit);
		}
		s.Append("\ninterface:\n");
		foreach (GameObject root in Object.FindObjectsOfType<GameObject>().Where(g => g.layer == LayersManager.guiLayer && !InGui(g.transform.parent)))
			Gui(root.transform, 1, s);
		if (Static.instance && Static.instance.uManager)
		{
			s.Append("units:\n");
			foreach (Unit u in Static.instance.uManager.getAllUnits().Where(u => u && u.gameObject.activeInHierarchy))
				s.Append("  " + Describe(u) + "\n");
		}
		// What a battle leaves on the field: graves, ghosts, explosions, ruins (the pooled combat effects).
		var effects = Object.FindObjectsOfType<SpawnPool>().Where(p => p.poolName == "Combat").SelectMany(p => p.transform.Cast<Transform>())
			.Where(t => t.gameObject.activeSelf).GroupBy(t => t.name.Replace("(Clone)", "")).Select(g => g.Key + " x" + g.Count()).ToArray();
		if (effects.Length > 0) s.Append("effects: " + string.Join(", ", effects) + "\n");
		var taps = Object.FindObjectsOfType<Collider>().Where(c => c.gameObject.layer == LayersManager.clickableLayer && !c.GetComponent<Unit>()).ToArray();
		if (taps.Length > 0)
		{
			s.Append("tappable:\n");
			foreach (Collider c in taps) s.AppendFormat("  {0} at {1}\n", c.name, Flat(c.bounds.center));
		}
		return s.ToString();
	}

	static bool InGui(Transform t) { return t != null && (t.gameObject.layer == LayersManager.guiLayer || InGui(t.parent)); }

	static string Flat(Vector3 p) { return string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#})", p.x, p.z); }

	static void Gui(Transform t, int depth, StringBuilder s)
	{
		// A panel faded out to nothing hides what it holds.
		UIPanel panel = t.GetComponent<UIPanel>();
		if (!t.gameObject.activeInHierarchy || t.localScale.x == 0 || panel != null && panel.alpha == 0) return;
		UILabel label = t.GetComponent<UILabel>();
		UIButton button = t.GetComponent<UIButton>();
		UIToggle toggle = t.GetComponent<UIToggle>();
		var parts = new List<string>();
		// A button the tutorial locked (moved off the interface layer) takes no clicks.
		if (button != null && button.isEnabled && t.gameObject.layer == LayersManager.guiLayer) parts.Add("[" + t.name + "]");
		if (label != null && label.enabled && !string.IsNullOrEmpty(label.text)) parts.Add(t.name + " \"" + label.text.Replace("\n", " ") + "\"");
		if (toggle != null && toggle.value && button == null) parts.Add("(" + t.name + " on)");
		if (parts.Count > 0) s.Append(new string(' ', depth * 2) + string.Join(" ", parts) + "\n");
		foreach (Transform child in t) Gui(child, parts.Count > 0 ? depth + 1 : depth, s);
	}

	static string Describe(Unit u)
	{
		string d = string.Format("{0} level {1} at {2}", u.name, u.level, Flat(u.transform.position));
		var dd = u as DamageDealer;
		if (dd != null && dd.data != null) d += string.Format(" hp {0} {1}", dd.HP, dd.dead ? "dead" : dd.team.ToString());
		var pb = u.pData as PBuilding;
		if (pb != null && Production.BuildingInConstruction(pb)) d += string.Format(" constructing, {0:0}s left", Production.GetBuildingUpgradeTime(pb));
		else if (pb != null && Production.BuildingIsCurrentlyUpgrading(pb)) d += string.Format(" upgrading, {0:0}s left", Production.GetBuildingUpgradeTime(pb));
		var mover = u as Mover;
		if (mover != null && mover.enabled) d += " " + (mover.GetType().GetField("curAnimation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(mover));
		return d;
	}
}
