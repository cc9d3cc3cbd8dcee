// Stand-in for the Unity engine's GameObject, Component and Behaviour: components, activation, lookups, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true, m_ActiveInHierarchy;
		internal string m_Tag = "Untagged";
		internal int m_Layer;
		internal bool m_IsAsset;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true) { foreach (Type t in components) AddComponent(t); }
		GameObject(string name, bool live)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			m_ActiveInHierarchy = live;
			FrameLoop.s_Objects.Add(this);
		}
		internal static GameObject CreateDetached(string name) { return new GameObject(name, false); }

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy { get { return m_ActiveInHierarchy; } }
		public int layer { get { return m_Layer; } set { m_Layer = value; } }
		/// <summary>
		/// Any string is accepted here, while Unity throws when setting a tag that is not defined
		/// in the Tag Manager; CompareTag and the tag searches here likewise just compare strings.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value; } }
		public bool CompareTag(string tag) { return m_Tag == tag; }

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			RefreshActive();
		}

		internal void RefreshActive()
		{
			Transform p = m_Transform.m_Parent;
			bool now = m_ActiveSelf && !m_Destroyed && ((object)p == null || p.m_GameObject.m_ActiveInHierarchy);
			if (now == m_ActiveInHierarchy) return;
			m_ActiveInHierarchy = now;
			foreach (Component c in m_Components.ToArray()) c.Sync();
			foreach (Transform child in m_Transform.m_Children.ToArray()) child.m_GameObject.RefreshActive();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			c.Sync();
			return c;
		}
		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && !m_IsAsset) FrameLoop.s_Behaviours.Add(b);
		}

		public Component GetComponent(Type type) { foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c; return null; }
		public T GetComponent<T>() { foreach (Component c in m_Components) if (c is T) return (T)(object)c; return default(T); }
		public Component[] GetComponents(Type type) { return Collect(type, true, false, false).ToArray(); }
		public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), true, false, false)); }
		public Component GetComponentInChildren(Type type) { return First(Collect(type, false, true, true)); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return First(Collect(type, includeInactive, true, true)); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { List<Component> l = Collect(typeof(T), includeInactive, true, true); return l.Count > 0 ? (T)(object)l[0] : default(T); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return Collect(type, includeInactive, true, false).ToArray(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(Collect(typeof(T), includeInactive, true, false)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.m_ActiveInHierarchy) continue;
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<Component> l = new List<Component>();
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
				if (includeInactive || t.m_GameObject.m_ActiveInHierarchy) l.AddRange(t.m_GameObject.Collect(typeof(T), true, false, false));
			return Cast<T>(l);
		}

		List<Component> Collect(Type type, bool includeInactive, bool children, bool firstOnly)
		{
			List<Component> into = new List<Component>();
			Collect(type, includeInactive, children, firstOnly, into);
			return into;
		}
		void Collect(Type type, bool includeInactive, bool children, bool firstOnly, List<Component> into)
		{
			if (children && !includeInactive && !m_ActiveInHierarchy) return;
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c)) { into.Add(c); if (firstOnly) return; }
			if (!children) return;
			foreach (Transform child in m_Transform.m_Children)
			{
				child.m_GameObject.Collect(type, includeInactive, true, firstOnly, into);
				if (firstOnly && into.Count > 0) return;
			}
		}
		static Component First(List<Component> l) { return l.Count > 0 ? l[0] : null; }
		static T[] Cast<T>(List<Component> l) { T[] r = new T[l.Count]; for (int i = 0; i < r.Length; i++) r[i] = (T)(object)l[i]; return r; }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		/// <summary>
		/// Delivers to the behaviours even when this object is inactive, unlike Unity, which sends
		/// no messages to inactive objects.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				if (!(c is MonoBehaviour)) continue;
				MethodInfo m = FrameLoop.FindMethod(c.GetType(), methodName, 1) ?? FrameLoop.FindMethod(c.GetType(), methodName, 0);
				if (m == null) continue;
				received = true;
				FrameLoop.Call(c, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
			}
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash >= 0 ? path.Substring(0, slash) : path;
			foreach (GameObject go in FrameLoop.s_Objects)
			{
				if (!go.m_ActiveInHierarchy || go.name != first) continue;
				if (name.StartsWith("/") && (object)go.m_Transform.m_Parent != null) continue;
				if (slash < 0) return go;
				Transform t = go.m_Transform.Find(path.Substring(slash + 1));
				if (t != null && t.m_GameObject.m_ActiveInHierarchy) return t.m_GameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in FrameLoop.s_Objects) if (go.m_ActiveInHierarchy && go.m_Tag == tag) return go;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return FrameLoop.s_Objects.FindAll(go => go.m_ActiveInHierarchy && go.m_Tag == tag).ToArray();
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			foreach (Transform child in m_Transform.m_Children.ToArray()) child.m_GameObject.DestroyNow();
			foreach (Component c in m_Components.ToArray()) if (!(c is Transform)) c.DestroyNow();
			Transform p = m_Transform.m_Parent;
			if ((object)p != null) p.m_Children.Remove(m_Transform);
			m_ActiveInHierarchy = false;
			m_Transform.m_Destroyed = true;
			FrameLoop.s_Objects.Remove(this);
			m_Destroyed = true;
		}

		// Takes this tree out of the scene (used for prefabs registered as assets).
		internal void MakeAsset()
		{
			m_IsAsset = true;
			FrameLoop.s_Objects.Remove(this);
			foreach (Component c in m_Components) if (c is MonoBehaviour) FrameLoop.s_Behaviours.Remove((MonoBehaviour)c);
			foreach (Transform child in m_Transform.m_Children) child.m_GameObject.MakeAsset();
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return (object)m_GameObject != null ? m_GameObject.m_Transform : null; } }
		public override string name
		{
			get { return (object)m_GameObject != null ? m_GameObject.name : base.name; }
			set { if ((object)m_GameObject != null) m_GameObject.name = value; else base.name = value; }
		}
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return m_GameObject.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return m_GameObject.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }

		internal virtual void Sync() { }
		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			if ((object)m_GameObject != null) m_GameObject.m_Components.Remove(this);
			m_Destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled == value) return; m_Enabled = value; Sync(); }
		}
		public bool isActiveAndEnabled { get { return m_Enabled && (object)m_GameObject != null && m_GameObject.m_ActiveInHierarchy; } }
	}
}
