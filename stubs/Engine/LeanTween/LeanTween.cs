// Stand-in for LeanTween and its path-editor components: moves along Bezier paths advanced each frame by a hidden driver.
using System.Collections.Generic;
using UnityEngine;

public class LTBezierPath
{
	public Vector3[] pts;

	// Points come in fours per curve: start, end control, start control, end.
	public LTBezierPath(Vector3[] pts_) { pts = pts_; }

	public int segments { get { return pts == null ? 0 : pts.Length / 4; } }

	public Vector3 point(float ratio)
	{
		int n = segments;
		// Each curve gets an equal share of the ratio whatever its length. LeanTween instead
		// splits the ratio by curve length, so speed along a path with uneven curves differs from
		// LeanTween.
		float f = Mathf.Clamp01(ratio) * n;
		int i = Mathf.Min((int)f, n - 1);
		float t = f - i, u = 1f - t;
		Vector3 a = pts[i * 4], c2 = pts[i * 4 + 1], c1 = pts[i * 4 + 2], b = pts[i * 4 + 3];
		return a * (u * u * u) + c1 * (3f * u * u * t) + c2 * (3f * u * t * t) + b * (t * t * t);
	}
}

public class LTDescr
{
	internal Transform trans;
	internal LTBezierPath path;
	internal float time;
	internal float delay;
	internal float passed;
	internal AnimationCurve easeCurve;

	public LTDescr setDelay(float delay) { this.delay = delay; return this; }
	public LTDescr setEase(AnimationCurve easeCurve) { this.easeCurve = easeCurve; return this; }

	// Returns true once the move is done.
	internal bool Step(float dt)
	{
		if (trans == null || path.segments == 0) return true;
		passed += dt;
		if (passed < delay) return false;
		float t = time > 0f ? Mathf.Clamp01((passed - delay) / time) : 1f;
		trans.position = path.point(easeCurve != null ? easeCurve.Evaluate(t) : t);
		return t >= 1f;
	}
}

public class LeanTween : MonoBehaviour
{
	static LeanTween driver;
	static List<LTDescr> tweens = new List<LTDescr>();

	static public LTDescr move(GameObject gameObject, Vector3[] to, float time)
	{
		if (driver == null)
		{
			GameObject go = new GameObject("~LeanTween");
			DontDestroyOnLoad(go);
			driver = go.AddComponent<LeanTween>();
			tweens.Clear();
		}
		LTDescr d = new LTDescr { trans = gameObject.transform, path = new LTBezierPath(to), time = time };
		tweens.Add(d);
		return d;
	}

	void Update()
	{
		foreach (LTDescr d in tweens.ToArray())
			if (d.Step(Time.deltaTime)) tweens.Remove(d);
	}
}

public class LeanTweenPath : MonoBehaviour
{
	public Transform[] pts = new Transform[0];

	public Vector3[] vec3 { get { return System.Array.ConvertAll(pts, t => t.position); } }
}

public class LeanTweenPathControl : MonoBehaviour { }
