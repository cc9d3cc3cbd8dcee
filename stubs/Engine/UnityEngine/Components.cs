// Stand-in for the Unity engine's built-in components as plain state: Camera, Renderer, Collider, Physics, ParticleSystem, Animation, Animator, AudioSource.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		/// <summary>
		/// Draws nothing, whereas Unity renders the camera's view.
		/// </summary>
		public void Render() { }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in FrameLoop.s_Objects)
					if (go.m_ActiveInHierarchy && go.m_Tag == "MainCamera")
						foreach (Component c in go.m_Components) if (c is Camera && ((Camera)c).enabled) return (Camera)c;
				return null;
			}
		}
		public static Camera[] allCameras { get { return System.Array.ConvertAll(FindObjectsOfType(typeof(Camera)), o => (Camera)o); } }

		// Pixels per unit at camera depth z: orthographic, or a plain pinhole for perspective cameras.
		float Scale(float z) { return orthographic ? pixelHeight / (2f * orthographicSize) : pixelHeight / (2f * Mathf.Max(z, 1E-05f) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad)); }
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = transform.InverseTransformPoint(position);
			float k = Scale(l.z);
			return new Vector3(l.x * k + pixelWidth * 0.5f, l.y * k + pixelHeight * 0.5f, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float k = Scale(position.z);
			return transform.TransformPoint(new Vector3((position.x - pixelWidth * 0.5f) / k, (position.y - pixelHeight * 0.5f) / k, position.z));
		}
		public Vector3 WorldToViewportPoint(Vector3 position) { Vector3 s = WorldToScreenPoint(position); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
		public Vector3 ViewportToWorldPoint(Vector3 position) { return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z)); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z); }
		public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z); }
		public Ray ScreenPointToRay(Vector3 position)
		{
			if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
			Vector3 origin = transform.position;
			return new Ray(origin, ScreenToWorldPoint(new Vector3(position.x, position.y, 1f)) - origin);
		}
	}

	public class Renderer : Component
	{
		Material m_Material;
		[System.NonSerialized] bool m_Instanced;
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		// Like Unity, the first use of material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				if (!m_Instanced) { m_Material = m_Material != null ? new Material(m_Material) : new Material((Shader)null); m_Instanced = true; }
				return m_Material;
			}
			set { m_Material = value; m_Instanced = true; }
		}
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; m_Instanced = false; } }
		public Material[] materials { get { return new Material[] { material }; } set { material = value.Length > 0 ? value[0] : null; } }
		public Material[] sharedMaterials { get { return m_Material != null ? new Material[] { m_Material } : new Material[0]; } set { sharedMaterial = value.Length > 0 ? value[0] : null; } }
		/// <summary>
		/// A zero-size box at the object's position, unlike Unity, which bounds the rendered
		/// geometry in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		/// <summary>
		/// mesh and sharedMesh are one value here, whereas Unity's mesh getter gives the filter its
		/// own copy of the shared mesh on first use.
		/// </summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		/// <summary>
		/// Always misses, unlike Unity, which tests the ray against this collider.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	// No physics scene: rays hit nothing.
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
		public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10f;
		public Color startColor { get; set; } = Color.white;
		public float startLifetime { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public bool loop { get; set; } = true;
		/// <summary>
		/// No particles are simulated: the count is always 0 and Emit does nothing, whereas Unity
		/// spawns and counts them.
		/// </summary>
		public int particleCount { get { return 0; } }
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { Play(); }
		public void Stop() { isPlaying = false; }
		public void Stop(bool withChildren) { Stop(); }
		public void Pause() { isPlaying = false; }
		public void Clear() { }
		public void Emit(int count) { }
		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { }
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
	}

	// Clips have no length here, so an Animation is never left playing.
	public class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public bool isPlaying { get { return false; } }
		public bool IsPlaying(string name) { return false; }
		public bool Play() { return true; }
		public bool Play(string animation) { return true; }
		public void Stop() { }
		public void Stop(string name) { }
	}

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		public float length { get; internal set; }
		public float normalizedTime { get; internal set; }
		public bool IsName(string name) { return m_Name == name; }
	}

	// States are taken to be one second long; normalizedTime runs with time and speed from the last Play.
	public class Animator : Behaviour
	{
		string m_State = "";
		float m_Time, m_Start;
		readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		public float speed { get; set; } = 1f;
		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		/// <summary>
		/// The layer is ignored, so one state serves all layers.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime) { m_State = stateName; m_Time = normalizedTime; m_Start = Time.time; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo i = new AnimatorStateInfo();
			i.m_Name = m_State;
			i.length = 1f;
			i.normalizedTime = m_Time + (Time.time - m_Start) * speed;
			return i;
		}
		public void SetBool(string name, bool value) { m_Parameters[name] = value; }
		public bool GetBool(string name) { object v; return m_Parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetFloat(string name, float value) { m_Parameters[name] = value; }
		public void SetInteger(string name, int value) { m_Parameters[name] = value; }
		public void SetTrigger(string name) { m_Parameters[name] = true; }
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// A clip that does not loop never reads as playing, whereas Unity reports true until it
		/// ends; PlayOneShot leaves isPlaying as it is.
		/// </summary>
		public void Play() { isPlaying = loop; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
	}
}
