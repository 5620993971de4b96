// Stand-in for NGUI: the widgets (rect, widget, label, 2D sprite, panel); they hold their state, nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }
	public abstract float alpha { get; set; }

	// The nearest rect above this one in the hierarchy.
	public UIRect parent
	{
		get
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r) return r;
			}
			return null;
		}
	}

	// No anchors are kept: nothing to update.
	public void ResetAndUpdateAnchors() { }
}

public class UIWidget : UIRect
{
	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mWidth = 100;
	[SerializeField] int mHeight = 100;
	[SerializeField] Material mMaterial;

	public Color color { get { return mColor; } set { mColor = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }
	public virtual Material material { get { return mMaterial; } set { mMaterial = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value; } }

	// The label's localization key holder, added when first asked for.
	public UILocalize localize
	{
		get { return GetComponent<UILocalize>() ?? gameObject.AddComponent<UILocalize>(); }
	}

	// Sets the text to the localized text of the key.
	public void Localize()
	{
		text = Localization.Get(localize.key);
	}
}

public class UILocalize : MonoBehaviour
{
	public string key;
}

public class UIBasicSprite : UIWidget { }

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	// Nothing is drawn: there is no geometry or clipping to rebuild.
	public void Refresh() { }
	public void InvalidateClipping() { }
}
