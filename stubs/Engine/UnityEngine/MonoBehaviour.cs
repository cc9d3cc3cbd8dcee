// Stand-in for the Unity engine's MonoBehaviour: life-cycle state, coroutines, Invoke; plus the yield instructions.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal readonly string m_MethodName;
		internal object m_Wait;
		internal int m_YieldFrame;
		internal float m_ResumeAt;
		internal bool m_Done;
		internal Coroutine m_Parent;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) { m_Owner = owner; m_Routine = routine; m_MethodName = methodName; }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Running, m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		internal readonly List<InvokeEntry> m_Invokes = new List<InvokeEntry>();

		internal sealed class InvokeEntry
		{
			public string name;
			public float time, repeat;
		}

		public MonoBehaviour() { }

		// Awake once the object is active, then OnEnable/OnDisable whenever enabled-and-active changes.
		internal override void Sync()
		{
			if (m_Destroyed || (object)m_GameObject == null || m_GameObject.m_IsAsset) return;
			if (m_GameObject.m_ActiveInHierarchy && !m_Awoken)
			{
				m_Awoken = true;
				FrameLoop.Send(this, "Awake");
			}
			bool run = m_GameObject.m_ActiveInHierarchy && m_Enabled && m_Awoken && !m_Destroyed;
			if (run && !m_Running) { m_Running = true; FrameLoop.Send(this, "OnEnable"); }
			else if (!run && m_Running) { m_Running = false; FrameLoop.Send(this, "OnDisable"); }
			if (!m_GameObject.m_ActiveInHierarchy) StopAllCoroutines();
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if (m_Running) { m_Running = false; FrameLoop.Send(this, "OnDisable"); }
			if (m_Awoken) FrameLoop.Send(this, "OnDestroy");
			StopAllCoroutines();
			m_Invokes.Clear();
			FrameLoop.s_Behaviours.Remove(this);
			base.DestroyNow();
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return FrameLoop.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = FrameLoop.FindMethod(GetType(), methodName, value != null ? 1 : 0) ?? FrameLoop.FindMethod(GetType(), methodName, value != null ? 0 : 1);
			IEnumerator routine = m != null ? FrameLoop.Call(this, m, m.GetParameters().Length == 1 ? new object[] { value } : null) as IEnumerator : null;
			if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return FrameLoop.StartRoutine(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) { StopWhere(c => c.m_Routine == routine); }
		public void StopCoroutine(Coroutine routine) { StopWhere(c => c == routine); }
		public void StopCoroutine(string methodName) { StopWhere(c => c.m_MethodName == methodName); }
		public void StopAllCoroutines() { StopWhere(c => true); }
		void StopWhere(System.Predicate<Coroutine> match)
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				if (match(c)) { c.m_Done = true; m_Coroutines.Remove(c); }
		}

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }
		/// <summary>
		/// This stub takes any repeatRate, and Invoke passes 0 through it; Unity's InvokeRepeating
		/// throws for a repeatRate of 0.00001 or less.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			if (FrameLoop.FindMethod(GetType(), methodName, 0) == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); return; }
			InvokeEntry e = new InvokeEntry();
			e.name = methodName;
			e.time = Time.time + time;
			e.repeat = repeatRate;
			m_Invokes.Add(e);
		}
		public void CancelInvoke() { m_Invokes.Clear(); }
		public void CancelInvoke(string methodName) { m_Invokes.RemoveAll(e => e.name == methodName); }
		public bool IsInvoking() { return m_Invokes.Count > 0; }
		public bool IsInvoking(string methodName) { return m_Invokes.Exists(e => e.name == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
