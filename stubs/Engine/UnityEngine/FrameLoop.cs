// Stand-in for the Unity engine's player loop and Time: steps live behaviours frame by frame (no scene, no rendering).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		/// <summary>
		/// Time moves only when FrameLoop.Step advances it by the step given there, not by the wall
		/// clock as in Unity; realtimeSinceStartup alone reads a real clock.
		/// </summary>
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; } = 1f / 30f;
		public static float unscaledDeltaTime { get; private set; } = 1f / 30f;
		public static float smoothDeltaTime { get; private set; } = 1f / 30f;
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Nothing here calls FixedUpdate, so this value has no effect, unlike Unity, which steps
		/// physics and FixedUpdate by it.
		/// </summary>
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }
		/// <summary>
		/// Equals time here and is not reset by Application.LoadLevel, while Unity restarts it at
		/// each level load.
		/// </summary>
		public static float timeSinceLevelLoad { get { return time; } }
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			smoothDeltaTime += (deltaTime - smoothDeltaTime) * 0.2f;
			time += deltaTime;
			unscaledTime += dt;
			frameCount++;
		}

		internal static void Reset()
		{
			time = unscaledTime = 0f;
			deltaTime = unscaledDeltaTime = smoothDeltaTime = 1f / 30f;
			timeScale = 1f;
			frameCount = 0;
		}
	}

	public static class FrameLoop
	{
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_Destroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

		// One frame: Start what is pending, Update, due invokes and coroutines, LateUpdate, end-of-frame coroutines, then destroy.
		public static void Step(float deltaTime = 1f / 30f)
		{
			Time.Advance(deltaTime);
			MonoBehaviour[] all = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in all)
			{
				if (!b.m_Running || b.m_Started) continue;
				b.m_Started = true;
				IEnumerator r = Send(b, "Start") as IEnumerator;
				if (r != null) b.StartCoroutine(r);
			}
			foreach (MonoBehaviour b in all) if (b.m_Running && b.m_Started) Send(b, "Update");
			foreach (MonoBehaviour b in s_Behaviours.ToArray()) RunInvokes(b);
			foreach (MonoBehaviour b in s_Behaviours.ToArray()) RunCoroutines(b, false);
			foreach (MonoBehaviour b in all) if (b.m_Running && b.m_Started) Send(b, "LateUpdate");
			foreach (MonoBehaviour b in s_Behaviours.ToArray()) RunCoroutines(b, true);
			for (int i = 0; i < s_Destroy.Count;)
			{
				KeyValuePair<Object, float> e = s_Destroy[i];
				if (e.Value > Time.time) { i++; continue; }
				s_Destroy.RemoveAt(i);
				e.Key.DestroyNow();
			}
		}

		public static void Run(int frames, float deltaTime = 1f / 30f)
		{
			for (int i = 0; i < frames; i++) Step(deltaTime);
		}

		// Destroys every object and clears time, registered resources and pending work (for tests).
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray()) if ((object)go.m_Transform.m_Parent == null) go.DestroyNow();
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Destroy.Clear();
			Resources.s_Registered.Clear();
			Time.Reset();
		}

		internal static void QueueDestroy(Object obj, float delay) { s_Destroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		static void RunInvokes(MonoBehaviour b)
		{
			if (b.m_Invokes.Count == 0) return;
			foreach (MonoBehaviour.InvokeEntry e in b.m_Invokes.ToArray())
			{
				if (b.m_Destroyed) return;
				if (Time.time < e.time || !b.m_Invokes.Contains(e)) continue;
				if (e.repeat > 0f) e.time += e.repeat;
				else b.m_Invokes.Remove(e);
				Call(b, FindMethod(b.GetType(), e.name, 0), null);
			}
		}

		static void RunCoroutines(MonoBehaviour b, bool endOfFrame)
		{
			if (b.m_Coroutines.Count == 0) return;
			foreach (Coroutine c in b.m_Coroutines.ToArray())
				if (!c.m_Done && (c.m_Wait is WaitForEndOfFrame) == endOfFrame && Ready(c)) Advance(c);
		}

		static bool Ready(Coroutine c)
		{
			object w = c.m_Wait;
			if (w is WaitForEndOfFrame) return true;
			if (Time.frameCount <= c.m_YieldFrame) return false;
			if (w is WaitForSeconds) return Time.time >= c.m_ResumeAt;
			if (w is Coroutine) return ((Coroutine)w).m_Done;
			PropertyInfo done = w != null && !(w is YieldInstruction) ? w.GetType().GetProperty("isDone") : null;
			return done == null || done.PropertyType != typeof(bool) || (bool)done.GetValue(w, null);
		}

		internal static Coroutine StartRoutine(MonoBehaviour b, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if ((object)b.m_GameObject != null && !b.m_GameObject.m_ActiveInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(b, routine, methodName);
			b.m_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			while (true)
			{
				bool more;
				try { more = c.m_Routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (c.m_Done) return;
				if (!more)
				{
					c.m_Done = true;
					c.m_Owner.m_Coroutines.Remove(c);
					Coroutine p = c.m_Parent;
					if (p != null && !p.m_Done && p.m_Wait == c) Advance(p);
					return;
				}
				object y = c.m_Routine.Current;
				if (y is IEnumerator) y = c.m_Owner.StartCoroutine((IEnumerator)y);
				c.m_Wait = y;
				c.m_YieldFrame = Time.frameCount;
				if (y is WaitForSeconds) c.m_ResumeAt = Time.time + ((WaitForSeconds)y).m_Seconds;
				Coroutine inner = y as Coroutine;
				if (inner == null) return;
				if (!inner.m_Done) { inner.m_Parent = c; return; }
			}
		}

		internal static object Send(MonoBehaviour b, string message)
		{
			MethodInfo m = FindMethod(b.GetType(), message, 0);
			return m != null ? Call(b, m, null) : null;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		// Finds a (possibly private) instance method by name and parameter count, as Unity's messages are found.
		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			MethodInfo found;
			if (s_Methods.TryGetValue((type, name, parameters), out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters) { found = m; break; }
			s_Methods[(type, name, parameters)] = found;
			return found;
		}
	}
}
