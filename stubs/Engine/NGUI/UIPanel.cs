// Stand-in for NGUI's panels, scroll views, grids, tables, input fields and small components, laid out without drawing.
using UnityEngine;

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	public int depth = 0;
	public Vector4 baseClipRegion = Vector4.zero;
	public Vector2 clipOffset = Vector2.zero;
	public Vector2 clipSoftness = Vector2.zero;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public float height { get { return baseClipRegion.w; } }
	public Vector2 GetViewSize() { return new Vector2(baseClipRegion.z, baseClipRegion.w); }
}

public class UIScrollView : MonoBehaviour
{
	public Vector2 customMovement = Vector2.zero;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform); } }

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
	}

	/// <summary>
	/// Does nothing here, while NGUI moves the content back to its starting place.
	/// RestrictWithinBounds below likewise never moves anything and always returns false, where
	/// NGUI returns true after pulling the content back inside the panel.
	/// </summary>
	public void ResetPosition() { }
	public bool RestrictWithinBounds(bool instant) { return false; }
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UIWidgetContainer : MonoBehaviour { }

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;

	void Start() { Reposition(); }
	void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

	// Active children in order, one cell apart.
	public void Reposition()
	{
		int i = 0;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf) continue;
			Vector3 p = t.localPosition;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * i, 0f, p.z) : new Vector3(0f, -cellHeight * i, p.z);
			i++;
		}
	}
}

public class UITable : UIWidgetContainer
{
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow = false;

	void Start() { Reposition(); }
	void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

	// Active children left to right by their widget bounds, a new row every 'columns' children (0: one row).
	public void Reposition()
	{
		float x = 0f, y = 0f, rowHeight = 0f;
		int col = 0;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf) continue;
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
			t.localPosition = new Vector3(x - b.min.x + padding.x, y - b.max.y - padding.y, t.localPosition.z);
			x += b.size.x + padding.x * 2f;
			rowHeight = Mathf.Max(rowHeight, b.size.y + padding.y * 2f);
			if (columns > 0 && ++col >= columns) { col = 0; x = 0f; y -= rowHeight; rowHeight = 0f; }
		}
	}
}

public class UIInput : MonoBehaviour
{
	public string value = "";
	public string defaultText = "";
}

public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera;
}

public class UICamera : MonoBehaviour { }

public class UIDragDropItem : MonoBehaviour { }
