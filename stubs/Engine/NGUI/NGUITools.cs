// Stand-in for NGUI's NGUITools and NGUIMath helpers the code calls.
using UnityEngine;

static public class NGUITools
{
	static public T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go.AddComponent<T>();
	}

	static public void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
}

static public class NGUIMath
{
	// Widgets are centred on their transforms; bounds of the active ones under trans, in trans's space.
	static public Bounds CalculateRelativeWidgetBounds(Transform trans) { return WidgetBounds(trans, true); }

	static public Bounds CalculateAbsoluteWidgetBounds(Transform trans) { return WidgetBounds(trans, false); }

	static Bounds WidgetBounds(Transform trans, bool relative)
	{
		Bounds b = new Bounds();
		bool any = false;
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			for (int i = 0; i < 4; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f * w.width : 0.5f * w.width, (i & 2) == 0 ? -0.5f * w.height : 0.5f * w.height, 0f);
				Vector3 p = w.transform.TransformPoint(corner);
				if (relative) p = trans.InverseTransformPoint(p);
				if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}
}
