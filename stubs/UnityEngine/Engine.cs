// Stand-in for the Unity engine: the frame loop, messages, coroutines, destruction, level loading, Time,
// Input, Application, Screen, Debug, PlayerPrefs. Nothing is drawn; time is virtual (a fixed step a frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>The host's handle on the stand-in: assets folder, scene builder and the frame loop.</summary>
	public static class Engine
	{
		public static string resourcesPath = "Resources";
		public static Action<string> sceneBuilder;
		// A binary fraction of a second, so that Time.time and the game's float sums of it stay exact: a seeded
		// battle then plays the same whenever it starts.
		public static float frameTime = 1f / 16;
		public static bool quitRequested;

		internal static List<GameObject> objects = new List<GameObject>();
		static List<Behaviour> behaviours = new List<Behaviour>();
		static List<Routine> routines = new List<Routine>();
		static List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static string pendingLevel;
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>Builds the first scene: its objects wake, but no OnLevelWasLoaded is sent (as in Unity).</summary>
		public static void LoadFirstScene(string name)
		{
			Application.loadedLevelName = name;
			sceneBuilder(name);
		}

		public static void Run(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end - frameTime / 2 && !quitRequested) Frame();
		}

		/// <summary>
		/// Each frame runs only Start, Update and LateUpdate; FixedUpdate and OnGUI are never
		/// called, unlike in Unity.
		/// </summary>
		public static void Frame()
		{
			Time.Advance(frameTime);
			Input.BeginFrame();
			Behaviour[] all = behaviours.ToArray();
			foreach (Behaviour b in all)
				if (Object.Alive(b) && b.awoken && !b.started && b.isActiveAndEnabled) { b.started = true; Call(b, "Start", null); }
			foreach (Behaviour b in all)
				if (Object.Alive(b) && b.started && b.isActiveAndEnabled) Call(b, "Update", null);
			RunRoutines(false);
			foreach (Behaviour b in all)
				if (Object.Alive(b) && b.started && b.isActiveAndEnabled) Call(b, "LateUpdate", null);
			RunRoutines(true);
			foreach (var pair in pendingDestroy.ToArray())
				if (pair.Value <= Time.time) { pendingDestroy.Remove(pair); DestroyNow(pair.Key); }
			if (pendingLevel != null) LoadPendingLevel();
			behaviours.RemoveAll(b => b.destroyed);
			Input.EndFrame();
		}

		/// <summary>Destroys every object and forgets all engine state (between tests).</summary>
		public static void Reset()
		{
			// The scene goes first, then what lives across scenes, as when a level unloads before the player quits.
			foreach (GameObject go in objects.OrderBy(g => g.keepOnLoad).ToArray()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear(); behaviours.Clear(); routines.Clear(); pendingDestroy.Clear();
			pendingLevel = null; quitRequested = false;
			Resources.cache.Clear();
			Time.Reset();
			Input.EndFrame();
			Input.SetMouse(Vector3.zero, false);
			Input.BeginFrame();
		}

		internal static void LoadLevel(string name) { pendingLevel = name; }

		static void LoadPendingLevel()
		{
			string name = pendingLevel;
			pendingLevel = null;
			foreach (GameObject go in objects.ToArray())
				if (go && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
			Application.loadedLevelName = name;
			Application.loadedLevel++;
			sceneBuilder(name);
			foreach (Behaviour b in behaviours.ToArray())
				if (Object.Alive(b) && b.gameObject.activeInHierarchy) Call(b, "OnLevelWasLoaded", Application.loadedLevel);
		}

		// ---- objects ----

		internal static void Register(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null) return;
			behaviours.Add(b);
			if (c.gameObject.activeInHierarchy) Wake(b);
		}

		static void Wake(Behaviour b)
		{
			if (!b.awoken) { b.awoken = true; Call(b, "Awake", null); }
			if (Object.Alive(b) && b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable", null);
		}

		/// <summary>Turns a freshly built (asset-like) hierarchy into scene objects and wakes it.</summary>
		internal static void Adopt(GameObject root)
		{
			var all = new List<GameObject>();
			Gather(root.transform, all);
			foreach (GameObject go in all) { go.isAsset = false; objects.Add(go); }
			foreach (GameObject go in all)
				foreach (Component c in go.components.ToArray())
					if (Object.Alive(c) && c is Behaviour) { behaviours.Add((Behaviour)c); if (go.activeInHierarchy) Wake((Behaviour)c); }
		}
		static void Gather(Transform t, List<GameObject> all)
		{
			all.Add(t.gameObject);
			foreach (Transform c in t.children) Gather(c, all);
		}

		internal static void ActivationChanged(GameObject go, bool was)
		{
			if (go.isAsset || go.activeInHierarchy == was) return;
			Propagate(go, !was, true);
		}
		static void Propagate(GameObject go, bool active, bool first)
		{
			if (!first && !go.activeSelf) return;
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (!Object.Alive(b)) continue;
				if (active) Wake(b);
				else
				{
					if (b.awoken && b.enabled) Call(b, "OnDisable", null);
					if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, (string)null, true);
				}
			}
			foreach (Transform child in go.transform.children.ToArray()) Propagate(child.gameObject, active, false);
		}

		internal static void ScheduleDestroy(Object obj, float time) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, time)); }

		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				bool active = go.activeInHierarchy;
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) Teardown(c, active);
				go.destroyed = true;
				objects.Remove(go);
				if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				Teardown(comp, comp.gameObject.activeInHierarchy);
				comp.gameObject.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}
		static void Teardown(Component c, bool active)
		{
			Behaviour b = c as Behaviour;
			if (b != null && b.awoken && !c.gameObject.isAsset)
			{
				if (active && b.enabled) Call(b, "OnDisable", null);
				Call(b, "OnDestroy", null);
			}
			if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, (string)null, true);
			c.destroyed = true;
		}

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name, int args)
		{
			string key = type.FullName + ":" + name + ":" + args;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethod);
			return methods[key] = m;
		}

		/// <summary>Calls a message on a component as Unity does: found by name, any visibility; a one-parameter
		/// version takes the value, otherwise the parameterless one runs. Exceptions are logged, not thrown.</summary>
		internal static bool Call(Component c, string name, object value)
		{
			MethodInfo m1 = FindMethod(c.GetType(), name, 1), m = FindMethod(c.GetType(), name, 0);
			object[] args = null;
			if (m1 != null && (value != null || m == null))
			{
				Type p = m1.GetParameters()[0].ParameterType;
				m = m1;
				args = new[] { value ?? (p.IsValueType ? Activator.CreateInstance(p) : null) };
			}
			if (m == null) return false;
			try
			{
				object r = m.Invoke(c, args);
				if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r, name);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		// ---- coroutines ----

		class Routine
		{
			public MonoBehaviour owner; public IEnumerator routine; public string name; public Coroutine handle;
			public int frame; public float until = -1; public bool endOfFrame; public Coroutine waitFor;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e, string name)
		{
			var r = new Routine { owner = owner, routine = e, name = name, handle = new Coroutine() };
			routines.Add(r);
			Step(r);
			return r.handle;
		}

		static void Step(Routine r)
		{
			r.until = -1; r.endOfFrame = false; r.waitFor = null; r.frame = Time.frameCount;
			bool more;
			try { more = r.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more || !routines.Contains(r)) { Finish(r); return; }
			object y = r.routine.Current;
			if (y is WaitForSeconds) r.until = Time.time + ((WaitForSeconds)y).seconds;
			else if (y is WaitForEndOfFrame) r.endOfFrame = true;
			else if (y is Coroutine) r.waitFor = (Coroutine)y;
			else if (y is IEnumerator) r.waitFor = StartCoroutine(r.owner, (IEnumerator)y, null);
		}

		static void Finish(Routine r) { routines.Remove(r); r.handle.done = true; }

		static void RunRoutines(bool endPass)
		{
			foreach (Routine r in routines.ToArray())
			{
				if (!routines.Contains(r)) continue;
				if (!Object.Alive(r.owner)) { Finish(r); continue; }
				bool ready = endPass ? r.endOfFrame
					: !r.endOfFrame && (r.waitFor != null ? r.waitFor.done : r.until >= 0 ? Time.time >= r.until - 1e-4f : Time.frameCount > r.frame);
				if (ready) Step(r);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name, bool withInvokes = false)
		{
			foreach (Routine r in routines.ToArray())
				if (r.owner == (object)owner && (name == null ? withInvokes || r.name == null || !r.name.StartsWith("Invoke:") : r.name == name)) Finish(r);
		}
		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator e)
		{
			foreach (Routine r in routines.ToArray()) if (r.owner == (object)owner && r.routine == e) Finish(r);
		}

		internal static IEnumerator InvokeLater(MonoBehaviour owner, string method, float time)
		{
			if (time > 0) yield return new WaitForSeconds(time);
			Call(owner, method, null);
		}
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction { internal bool done; }
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// Step has no case for this type, so a coroutine that yields it resumes on the next frame as
	/// after a null yield, not after a physics step as in Unity.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	/// <summary>Stand-in: no network; a request is done at once with an error.</summary>
	public sealed class WWW { public string url; public string error = "offline"; public string text = ""; public WWW(string url) { this.url = url; } }

	public static class Time
	{
		static double now;
		public static float time { get { return (float)now; } }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		/// <summary>
		/// Follows the virtual clock, so it always equals Time.time; Unity's counts real seconds
		/// since start.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)now; } }
		internal static void Advance(float dt) { frameCount++; deltaTime = dt; now += dt; }
		internal static void Reset() { now = 0; frameCount = 0; deltaTime = 0; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public Vector2 position { get; private set; }
		public Vector2 deltaPosition { get; private set; }
		public TouchPhase phase { get; private set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
	}

	/// <summary>Input as the host sets it: one mouse (button 0), touches, keys pressed this frame, axes.</summary>
	public static class Input
	{
		static Vector3 mouse; static bool held, wasHeld, down, up;
		static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static Dictionary<string, float> axes = new Dictionary<string, float>(), frameAxes = new Dictionary<string, float>();
		static Touch[] _touches = new Touch[0];

		public static void SetMouse(Vector3 screenPosition, bool buttonHeld) { mouse = screenPosition; held = buttonHeld; }
		public static void PressKey(KeyCode key) { pressed.Add(key); }
		/// <summary>
		/// A value set here counts for the next frame only and reads 0 after that unless it is set
		/// again; Unity's GetAxis follows the input for as long as it is held.
		/// </summary>
		public static void SetAxis(string name, float value) { axes[name] = value; }

		internal static void BeginFrame()
		{
			down = held && !wasHeld; up = !held && wasHeld; wasHeld = held;
			keysDown = pressed; pressed = new HashSet<KeyCode>();
			frameAxes = axes; axes = new Dictionary<string, float>();
		}
		internal static void EndFrame() { keysDown.Clear(); frameAxes.Clear(); }

		public static Vector3 mousePosition { get { return mouse; } }
		/// <summary>
		/// Nothing here ever fills the touches, so touchCount is always 0 and the array is empty;
		/// Unity reports the device's touches.
		/// </summary>
		public static Touch[] touches { get { return _touches; } }
		public static int touchCount { get { return _touches.Length; } }
		public static bool anyKeyDown { get { return keysDown.Count > 0 || down; } }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static float GetAxis(string axisName) { float v; return frameAxes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
	}

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; }
		/// <summary>
		/// These answers are fixed: Linux player, no network and always playing, where Unity
		/// reports the real platform and connection.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
		public static bool isPlaying { get { return true; } }
		public static void LoadLevel(string name) { Engine.LoadLevel(name); }
		public static void Quit() { Engine.quitRequested = true; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720; Unity gives the actual screen or window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The same fixed string on every machine; Unity gives an identifier for the device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "stand-in-device"; } }
	}

	public static class Debug
	{
		/// <summary>Errors and exceptions logged so far (the host and tests read them).</summary>
		public static List<string> errors = new List<string>();
		public static bool quiet;
		public static void Log(object message) { if (!quiet) Console.Error.WriteLine(message); }
		public static void LogError(object message) { errors.Add("" + message); Console.Error.WriteLine("ERROR: " + message); }
		public static void LogException(Exception e) { errors.Add(e.ToString()); Console.Error.WriteLine("EXCEPTION: " + e); }
	}

	/// <summary>Kept in a JSON file (PlayerPrefs.path), written by Save.</summary>
	public static class PlayerPrefs
	{
		public static string path = "playerprefs.json";
		static Dictionary<string, object> values;
		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
				return values;
			}
		}
		public static void Reload() { values = null; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { object v; return Values.TryGetValue(key, out v) ? Convert.ToInt32(v) : 0; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static string GetString(string key) { object v; return Values.TryGetValue(key, out v) ? "" + v : ""; }
		public static void SetString(string key, string value) { Values[key] = value; }
		/// <summary>
		/// Values reach the file only through Save; Unity also writes them when the application
		/// quits.
		/// </summary>
		public static void Save() { File.WriteAllText(path, JsonConvert.SerializeObject(Values)); }
	}
}
