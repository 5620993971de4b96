// Stand-in for NGUI: buttons, toggles, grid, scroll view, progress bars, the event delegate and UICamera.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer { }

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	[SerializeField] Sprite mNormalSprite2D;

	// Disabling a button turns its collider off, so clicks no longer reach it.
	public bool isEnabled
	{
		get { Collider2D c = collider2D; return enabled && (c == null || c.enabled); }
		set { Collider2D c = collider2D; if (c) c.enabled = value; }
	}

	// The sprite the button shows; it is applied to the UI2DSprite on the button's object.
	public Sprite normalSprite2D
	{
		get { return mNormalSprite2D; }
		set
		{
			mNormalSprite2D = value;
			UI2DSprite sprite = GetComponent<UI2DSprite>();
			if (sprite) sprite.sprite2D = value;
		}
	}

	// Sent by the host's click, as NGUI's UICamera does.
	void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIToggle : UIWidgetContainer
{
	// Toggles sharing a group number > 0 switch each other off.
	public int group;
	// Objects shown while the toggle is on and hidden while it is off.
	public GameObject[] activate = new GameObject[0];
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			if (value && group != 0)
				foreach (GameObject go in Engine.objects.ToArray())
					foreach (UIToggle t in go.GetComponents<UIToggle>())
						if (t != this && t.group == group) t.value = false;
			Apply();
			EventDelegate.Execute(onChange);
		}
	}

	void Start() { Apply(); }

	void Apply()
	{
		foreach (GameObject go in activate) NGUITools.SetActive(go, mValue);
	}

	// A click flips the toggle; a toggle of a group can't be clicked off.
	void OnClick()
	{
		if (enabled && (group == 0 || !mValue)) value = !mValue;
	}
}

public class UIButtonScale : MonoBehaviour
{
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	Vector3 mScale;

	void Awake() { mScale = transform.localScale; }

	public void OnPress(bool isPressed)
	{
		transform.localScale = isPressed ? Vector3.Scale(mScale, pressed) : mScale;
	}
}

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }
	public Arrangement arrangement;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	// Places the active children in cells, in child order, on one line.
	public void Reposition()
	{
		int i = 0;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf) continue;
			bool horizontal = arrangement == Arrangement.Horizontal;
			t.localPosition = new Vector3(horizontal ? i * cellWidth : 0, horizontal ? 0 : -i * cellHeight, t.localPosition.z);
			i++;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	// Nothing is drawn or scrolled: there is no offset to move.
	public void SetDragAmount(float x, float y, bool updateScrollbars) { }
}

public class UIDragScrollView : MonoBehaviour { }

public class UIProgressBar : UIWidgetContainer
{
	public UIWidget foregroundWidget;
	[SerializeField] float mValue = 1f;

	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UISlider : UIProgressBar { }

public class UICamera : MonoBehaviour
{
	// The interface object under the pointer; the host sets it while it delivers a click.
	public static GameObject hoveredObject;
}

/// <summary>A method called by name on a component, with optional parameters, as wired in a prefab.</summary>
[Serializable]
public class EventDelegate
{
	// A parameter's value: obj itself (the component of the parameter's type when obj is a game object),
	// or, when field is set, that field or property of obj (of the component of obj that has it).
	[Serializable]
	public class Parameter
	{
		public Object obj;
		public string field;
	}

	public MonoBehaviour target;
	public string methodName;
	public Parameter[] parameters = new Parameter[0];

	public EventDelegate() { }
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	// Calls the method (any visibility) on target, or on the component of target's object that has it.
	public void Execute()
	{
		if (!target) return;
		foreach (MonoBehaviour b in new[] { target }.Concat(target.GetComponents<MonoBehaviour>()))
		{
			MethodInfo m = Engine.FindMethod(b.GetType(), methodName, parameters.Length);
			if (m == null) continue;
			ParameterInfo[] info = m.GetParameters();
			object[] args = parameters.Select((p, i) => Value(p, info[i].ParameterType)).ToArray();
			m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
			return;
		}
		Debug.LogError("EventDelegate: no " + methodName + " on " + target.name);
	}

	static object Value(Parameter p, Type type)
	{
		GameObject go = p.obj as GameObject;
		if (string.IsNullOrEmpty(p.field))
			return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : (object)p.obj;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		IEnumerable<object> owners = go != null ? go.GetComponents<Component>() : new object[] { p.obj };
		foreach (object o in owners)
		{
			PropertyInfo prop = o.GetType().GetProperty(p.field, flags);
			if (prop != null) return prop.GetValue(o);
			FieldInfo f = o.GetType().GetField(p.field, flags);
			if (f != null) return f.GetValue(o);
		}
		throw new Exception("EventDelegate: no " + p.field + " on " + p.obj.name);
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray()) d.Execute();
	}
}
