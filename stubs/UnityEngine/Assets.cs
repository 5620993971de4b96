// Stand-in for the Unity engine: Resources (the game's assets as JSON files, deserialized the way Unity
// does: fields by name, nested serializable classes, references inside a prefab and to other assets)
// and Instantiate's copy of objects (serialized fields copied, references inside the copy remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		internal static Dictionary<string, List<Object>> cache = new Dictionary<string, List<Object>>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			string name = null;
			int hash = path.IndexOf('#');
			// A '#' splits the path, and the part after it picks an asset by name among those in
			// one JSON file; Unity's Resources.Load takes the whole string as the path.
			if (hash >= 0) { name = path.Substring(hash + 1); path = path.Substring(0, hash); }
			List<Object> assets = LoadFile(path);
			if (assets == null) return null;
			foreach (Object a in assets)
				if (name == null || a.name == name)
				{
					Object found = AssetReader.As(a, type);
					if (found != null) return found;
				}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Engine.resourcesPath, path);
			if (!Directory.Exists(dir)) return new Object[0];
			var found = new List<Object>();
			foreach (string file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				string rel = Path.GetRelativePath(Engine.resourcesPath, file).Replace('\\', '/');
				foreach (Object a in LoadFile(rel.Substring(0, rel.Length - 5)))
				{
					Object o = AssetReader.As(a, type);
					if (o != null) found.Add(o);
				}
			}
			return found.ToArray();
		}

		static List<Object> LoadFile(string path)
		{
			List<Object> assets;
			if (cache.TryGetValue(path, out assets)) return assets;
			string file = Path.Combine(Engine.resourcesPath, path + ".json");
			if (!File.Exists(file)) return null;
			assets = cache[path] = new List<Object>();
			JToken json = JToken.Parse(File.ReadAllText(file));
			var reader = new AssetReader();
			foreach (JObject j in json is JArray ? json.Children<JObject>().ToArray() : new[] { (JObject)json })
				assets.Add(reader.Create(j, Path.GetFileName(path)));
			reader.Populate();
			return assets;
		}
	}

	/// <summary>Reads JSON assets into objects (two passes, so that references can point anywhere in a file).</summary>
	class AssetReader
	{
		static Dictionary<string, Type> types = new Dictionary<string, Type>();
		List<Tuple<object, JObject, GameObject>> pending = new List<Tuple<object, JObject, GameObject>>();
		List<ISerializationCallbackReceiver> after = new List<ISerializationCallbackReceiver>();

		internal static Object As(Object a, Type type)
		{
			if (type.IsInstanceOfType(a)) return a;
			GameObject go = a as GameObject;
			return go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface) ? go.GetComponent(type) : null;
		}

		internal static Type ResolveType(string name)
		{
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			for (int pass = 0; pass < 2 && t == null; pass++)
			{
				if (pass == 1)
					foreach (AssemblyName an in Assembly.GetEntryAssembly().GetReferencedAssemblies()) Assembly.Load(an);
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
					t = t ?? asm.GetType(name) ?? asm.GetType("UnityEngine." + name) ?? asm.GetType("Pathfinding." + name);
			}
			if (t == null) throw new Exception("Unknown type in an asset: " + name);
			return types[name] = t;
		}

		internal static object New(Type t) { return Activator.CreateInstance(t, true); }

		internal Object Create(JObject j, string defaultName)
		{
			if (j["$type"] == null) return Build(j, null, defaultName, null);
			Object o = (Object)New(ResolveType((string)j["$type"]));
			o.name = (string)j["name"] ?? defaultName;
			pending.Add(Tuple.Create((object)o, j, (GameObject)null));
			return o;
		}

		GameObject Build(JObject j, Transform parent, string defaultName, GameObject root)
		{
			var go = new GameObject((string)j["name"] ?? defaultName, true);
			root = root ?? go;
			if (parent != null) { go.transform._parent = parent; parent.children.Add(go.transform); }
			var claimed = new HashSet<Component>();
			foreach (JProperty p in j.Properties())
			{
				Transform tr = go.transform;
				switch (p.Name)
				{
					case "name": break;
					case "active": go.activeSelfRaw = (bool)p.Value; break;
					case "layer": go.layer = p.Value.Type == JTokenType.String ? LayerMask.NameToLayer((string)p.Value) : (int)p.Value; break;
					case "tag": go.tag = (string)p.Value; break;
					case "position": tr.localPosition = (Vector3)Read(p.Value, typeof(Vector3), root); break;
					case "rotation": tr.localRotation = (Quaternion)Read(p.Value, typeof(Quaternion), root); break;
					case "scale": tr.localScale = (Vector3)Read(p.Value, typeof(Vector3), root); break;
					case "components":
						foreach (JObject c in p.Value)
						{
							Type t = ResolveType((string)c["$type"]);
							Component comp = go.components.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
							claimed.Add(comp);
							pending.Add(Tuple.Create((object)comp, c, root));
						}
						break;
					case "children":
						foreach (JObject c in p.Value) Build(c, go.transform, null, root);
						break;
					default: throw new Exception("Unknown key '" + p.Name + "' in game object " + go.name);
				}
			}
			return go;
		}

		internal void Populate()
		{
			for (int i = 0; i < pending.Count; i++) Fill(pending[i].Item1, pending[i].Item2, pending[i].Item3);
			foreach (var r in after) r.OnAfterDeserialize();
		}

		void Fill(object target, JObject j, GameObject root)
		{
			foreach (JProperty p in j.Properties())
			{
				if (p.Name.StartsWith("$") || (p.Name == "name" && target is Object)) continue;
				MemberInfo m = FindMember(target.GetType(), p.Name);
				// A JSON key that no field or engine property takes throws here, whereas Unity
				// silently drops serialized data that matches no field.
				if (m == null) throw new Exception("No field '" + p.Name + "' on " + target.GetType().Name);
				FieldInfo f = m as FieldInfo;
				if (f != null) f.SetValue(target, Read(p.Value, f.FieldType, root));
				else ((PropertyInfo)m).SetValue(target, Read(p.Value, ((PropertyInfo)m).PropertyType, root));
			}
			if (target is ISerializationCallbackReceiver) after.Add((ISerializationCallbackReceiver)target);
		}

		static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, flags);
				if (f != null) return f;
			}
			for (Type t = type; t != null; t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty(name, flags);
				if (p != null && p.CanWrite && t.Assembly == typeof(Object).Assembly) return p;
			}
			return null;
		}

		object Read(JToken t, Type type, GameObject root)
		{
			if (t.Type == JTokenType.Null) return type.IsValueType ? New(type) : null;
			JObject jo = t as JObject;
			if (jo != null && (jo["$ref"] != null || jo["$asset"] != null)) return ReadReference(jo, type, root);
			if (type == typeof(string)) return (string)t;
			if (type == typeof(LayerMask))
				return (LayerMask)(t.Type == JTokenType.Array ? t.Aggregate(0, (m, n) => m | 1 << LayerMask.NameToLayer((string)n)) : (int)t);
			if (type.IsEnum) return t.Type == JTokenType.String ? Enum.Parse(type, (string)t) : Enum.ToObject(type, (long)t);
			if (type.IsPrimitive || type == typeof(object)) return t.ToObject(type == typeof(object) ? typeof(string) : type);
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Quaternion) || type == typeof(Rect))
			{
				float[] v = t.Select(x => (float)x).Concat(new float[4]).ToArray();
				if (type == typeof(Vector2)) return new Vector2(v[0], v[1]);
				if (type == typeof(Vector3)) return new Vector3(v[0], v[1], v[2]);
				if (type == typeof(Vector4)) return new Vector4(v[0], v[1], v[2], v[3]);
				if (type == typeof(Quaternion)) return Quaternion.Euler(v[0], v[1], v[2]);
				if (type == typeof(Rect)) return new Rect(v[0], v[1], v[2], v[3]);
				return new Color(v[0], v[1], v[2], t.Count() > 3 ? v[3] : 1f);
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				// A texture, material or other such asset given as a bare name becomes a new empty
				// object of that type with only its name set; Unity would load the real asset the
				// reference points to.
				if (t.Type == JTokenType.String)
				{
					if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || typeof(ScriptableObject).IsAssignableFrom(type))
						throw new Exception("A plain name can't stand for a " + type.Name + ": " + t);
					Object art = (Object)New(type);
					art.name = (string)t;
					return art;
				}
				Object o = (Object)New(jo["$type"] != null ? ResolveType((string)jo["$type"]) : type);
				o.name = (string)jo["name"] ?? "";
				Fill(o, jo, root);
				return o;
			}
			if (type.IsArray)
			{
				Type e = type.GetElementType();
				JToken[] items = t.Children().ToArray();
				Array a = Array.CreateInstance(e, items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(Read(items[i], e, root), i);
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)New(type);
				foreach (JToken item in t.Children()) list.Add(Read(item, type.GetGenericArguments()[0], root));
				return list;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary dict = (IDictionary)New(type);
				Type[] kv = type.GetGenericArguments();
				foreach (JProperty p in jo.Properties()) dict[Read(new JValue(p.Name), kv[0], root)] = Read(p.Value, kv[1], root);
				return dict;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
			{
				Type[] kv = type.GetGenericArguments();
				return Activator.CreateInstance(type, Read(jo["Key"], kv[0], root), Read(jo["Value"], kv[1], root));
			}
			if (t.Type == JTokenType.String && type.IsValueType)
				return Convert.ChangeType((string)t, type);
			object obj = New(jo["$type"] != null ? ResolveType((string)jo["$type"]) : type);
			Fill(obj, jo, root);
			return obj;
		}

		object ReadReference(JObject jo, Type type, GameObject root)
		{
			Object found;
			if (jo["$ref"] != null)
			{
				string path = (string)jo["$ref"];
				Transform t = path == "" ? root.transform : root.transform.Find(path);
				if (t == null) throw new Exception("No object '" + path + "' in prefab " + root.name);
				found = t.gameObject;
			}
			else
			{
				found = Resources.Load((string)jo["$asset"]);
				if (found == null) throw new Exception("No asset " + jo["$asset"]);
			}
			if (type.IsInstanceOfType(found)) return found;
			Object c = As(found, type);
			if (c == null) throw new Exception("No " + type.Name + " on " + found.name);
			return c;
		}
	}

	/// <summary>Instantiate: copies an object (a game object with its hierarchy) as Unity's serializer would.</summary>
	static class Cloner
	{
		class RefEq : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			var map = new Dictionary<object, object>(new RefEq());
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				Object copy = (Object)Copy(original, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root = CopyTree(go, null, map);
			root.name = go.name + "(Clone)";
			root.transform.localPosition = position ?? go.transform.position;
			root.transform.localRotation = rotation ?? go.transform.rotation;
			foreach (var pair in map.ToArray())
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			Engine.Adopt(root);
			return original is Component ? (Object)map[original] : root;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name, true) { layer = src.layer, tag = src.tag };
			g.activeSelfRaw = src.activeSelf;
			Transform t = g.transform, s = src.transform;
			t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
			if (parent != null) { t._parent = parent; parent.children.Add(t); }
			map[src] = g; map[s] = t;
			foreach (Component c in src.components.Skip(1))
			{
				if (!c) continue;
				var copy = (Component)AssetReader.New(c.GetType());
				copy._gameObject = g;
				g.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in s.children) CopyTree(child.gameObject, t, map);
			return g;
		}

		static object Copy(object src, Dictionary<object, object> map)
		{
			object dst;
			if (map.TryGetValue(src, out dst)) return dst;
			dst = AssetReader.New(src.GetType());
			if (!src.GetType().IsValueType) map[src] = dst;
			CopyFields(src, dst, map);
			return dst;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			var receiver = src as ISerializationCallbackReceiver;
			if (receiver != null) receiver.OnBeforeSerialize();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(flags))
				{
					if (f.IsNotSerialized || f.IsInitOnly) continue;
					bool stub = t.Assembly == typeof(Object).Assembly;
					if (!stub && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) continue;
					f.SetValue(dst, Value(f.GetValue(src), map));
				}
			if (dst is ISerializationCallbackReceiver) ((ISerializationCallbackReceiver)dst).OnAfterDeserialize();
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && t.Assembly == typeof(Object).Assembly)
				|| (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t));
		}

		static object Value(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			Type t = v.GetType();
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Assembly == typeof(Object).Assembly)) return v;
			if (v is Delegate) return null;
			if (v is Array)
			{
				var a = (Array)v;
				Array c = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) c.SetValue(Value(a.GetValue(i), map), i);
				return c;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)AssetReader.New(t);
				foreach (object item in (IList)v) list.Add(Value(item, map));
				return list;
			}
			if (v is IDictionary)
			{
				var d = (IDictionary)AssetReader.New(t);
				foreach (DictionaryEntry e in (IDictionary)v) d[e.Key] = Value(e.Value, map);
				return d;
			}
			return Copy(v, map);
		}
	}
}
