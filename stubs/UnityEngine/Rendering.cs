// Stand-in for the Unity engine: the camera's projection, and renderers, sprites, materials, meshes,
// particle systems and GUIText as plain data holders. Nothing is drawn; art is a placeholder with a name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		/// <summary>
		/// New cameras start orthographic here, while a camera added in Unity starts in
		/// perspective.
		/// </summary>
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public int cullingMask = -1;
		public float depth;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		public static Camera main { get { return allCameras.FirstOrDefault(c => c.tag == "MainCamera"); } }
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }
		/// <summary>
		/// Here the aspect is always the whole screen's ratio and cannot be set; Unity's follows
		/// the camera's viewport rectangle and can be assigned.
		/// </summary>
		public float aspect { get { return Screen.width / (float)Screen.height; } }

		// Half extents of the view at distance z (orthographic: constant).
		Vector2 Half(float z)
		{
			float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 h = Half(l.z);
			return new Vector3(0.5f + l.x / (2 * h.x), 0.5f + l.y / (2 * h.y), l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector2 h = Half(v.z);
			return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2 * h.x, (v.y - 0.5f) * 2 * h.y, v.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z)); }
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : (origin - transform.position).normalized);
		}
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Getting material returns the assigned instance itself, so a color change reaches every
		/// renderer that holds it; Unity's getter first gives each renderer its own copy.
		/// </summary>
		public Material material { get; set; }
		public int sortingOrder { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; private set; }
		public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
		public void Optimize() { }
		public void MarkDynamic() { }
	}

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader { get; set; }
		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; colors = new Dictionary<string, Color>(source.colors); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// An unknown name still yields a new Shader here, never null; Unity's Shader.Find returns
		/// null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	/// <summary>A placeholder sprite: a name and a size (100 pixels a world unit).</summary>
	public sealed class Sprite : Object
	{
		public Rect rect { get; set; } = new Rect(0, 0, 100, 100);
		public float pixelsPerUnit { get { return 100f; } }
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f)); } }
	}

	/// <summary>Emits nothing visible; keeps its play state and time so callers can wait for it to end.</summary>
	public class ParticleSystem : Behaviour
	{
		public bool enableEmission { get; set; } = true;
		public bool loop { get; set; } = true;
		public float time { get; set; }
		public float duration = 1f;
		public float startLifetime = 1f;
		public bool playOnAwake = true;
		bool playing;
		float stoppedAt = -1f;

		void OnEnable() { if (playOnAwake) Play(); }
		void Update()
		{
			if (!playing) return;
			time += Time.deltaTime;
			if (time >= duration) { if (loop) time -= duration; else { time = duration; Stop(); } }
		}
		public bool isPlaying { get { return playing; } }
		public void Play() { if (!playing) time = 0; playing = true; stoppedAt = -1f; }
		public void Stop() { if (playing) { playing = false; stoppedAt = Time.time; } }
		public void Clear(bool withChildren) { stoppedAt = -1f; }
		public bool IsAlive(bool withChildren)
		{
			bool alive = playing && enableEmission || stoppedAt >= 0 && Time.time - stoppedAt < startLifetime;
			if (withChildren) alive |= GetComponentsInChildren<ParticleSystem>().Any(p => p != this && p.IsAlive(false));
			return alive;
		}
	}

	public sealed class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
