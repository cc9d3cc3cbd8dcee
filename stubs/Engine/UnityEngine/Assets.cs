// Stand-in for the Unity engine's assets and loading: Resources, TextAsset, AssetBundle, WWW, textures, Material, Shader, Mesh, AnimationCurve.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Loads from the folder Root: a file with any extension is a TextAsset (or a ScriptableObject read from JSON);
	// other assets (prefabs) exist only when registered.
	public static class Resources
	{
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		internal static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { IncludeFields = true };

		public static void Register(string path, Object asset)
		{
			s_Registered[Norm(path)] = asset;
			GameObject go = asset as GameObject;
			if (go != null) go.MakeAsset();
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o;
			if (s_Registered.TryGetValue(Norm(path), out o)) return systemTypeInstance.IsInstanceOfType(o) ? o : null;
			string full = Path.Combine(Root, Norm(path)), dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta"))
					return FromBytes(name, File.ReadAllBytes(f), systemTypeInstance);
			return null;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			string dir = Norm(path);
			foreach (KeyValuePair<string, Object> kv in s_Registered)
				if ((dir.Length == 0 || kv.Key.StartsWith(dir + "/", StringComparison.OrdinalIgnoreCase)) && systemTypeInstance.IsInstanceOfType(kv.Value)) found.Add(kv.Value);
			string full = Path.Combine(Root, dir);
			if (Directory.Exists(full))
				foreach (string f in Directory.GetFiles(full, "*", SearchOption.AllDirectories))
				{
					if (f.EndsWith(".meta")) continue;
					Object o = FromBytes(Path.GetFileNameWithoutExtension(f), File.ReadAllBytes(f), systemTypeInstance);
					if (o != null) found.Add(o);
				}
			return found.ToArray();
		}

		/// <summary>
		/// Does nothing here, whereas Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		static string Norm(string path) { return path.Replace('\\', '/').Trim('/'); }

		internal static Object FromBytes(string name, byte[] bytes, Type type)
		{
			Object o = null;
			if (type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(bytes);
			else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				try { o = (Object)JsonSerializer.Deserialize(bytes, type, s_Json); }
				catch (Exception e) { Debug.LogError("Can't read " + name + " as " + type.Name + ": " + e.Message); }
			}
			if (o != null) o.name = name;
			return o;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this(new byte[0]) { }
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); } }
		public override string ToString() { return text; }
	}

	// A bundle file here is a JSON object mapping asset names to their content (text, or JSON for ScriptableObjects).
	public class AssetBundle : Object
	{
		readonly Dictionary<string, string> m_Assets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static AssetBundle CreateFromFile(string path) { return File.Exists(path) ? CreateFromMemoryImmediate(File.ReadAllBytes(path)) : null; }
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			AssetBundle bundle = new AssetBundle();
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(binary))
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
						bundle.m_Assets[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
			}
			catch (Exception e)
			{
				Debug.LogError("Can't create asset bundle: " + e.Message);
				return null;
			}
			return bundle;
		}

		public string[] GetAllAssetNames() { return new List<string>(m_Assets.Keys).ToArray(); }
		public bool Contains(string name) { return Find(name) != null; }
		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
		public Object LoadAsset(string name, Type type)
		{
			string key = Find(name);
			// A prefab entry holds the path of a prefab registered with Resources.Register.
			if (key != null && key.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) return Resources.Load(m_Assets[key], type);
			return key != null ? Resources.FromBytes(Path.GetFileNameWithoutExtension(key), Encoding.UTF8.GetBytes(m_Assets[key]), type) : null;
		}
		/// <summary>
		/// Objects already loaded from the bundle are left alone even when unloadAllLoadedObjects
		/// is true, unlike Unity, which destroys them in that case.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { m_Assets.Clear(); }

		// By full name, or like Unity by the name without folder and extension.
		string Find(string name)
		{
			if (m_Assets.ContainsKey(name)) return name;
			foreach (string k in m_Assets.Keys)
				if (string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase)) return k;
			return null;
		}
	}

	// Fetches over HTTP(S) or file:// in the background; coroutines wait on isDone.
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Http = new HttpClient();
		readonly Task m_Task;
		byte[] m_Bytes;
		string m_Error;
		readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_Task = Task.Run(() => Fetch(url, postData, headers));
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://")) { m_Bytes = File.ReadAllBytes(new Uri(url).LocalPath); return; }
				HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage res = await s_Http.SendAsync(req))
				{
					m_Bytes = await res.Content.ReadAsByteArrayAsync();
					foreach (KeyValuePair<string, IEnumerable<string>> h in res.Headers) m_ResponseHeaders[h.Key] = string.Join(",", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in res.Content.Headers) m_ResponseHeaders[h.Key] = string.Join(",", h.Value);
					if (!res.IsSuccessStatusCode) m_Error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e) { m_Error = e.Message; }
		}

		public string url { get; private set; }
		public bool isDone { get { return m_Task.IsCompleted; } }
		/// <summary>
		/// Jumps from 0 to 1 when the fetch completes, unlike Unity, which reports the fraction
		/// downloaded.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone && m_Bytes != null ? m_Bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return m_ResponseHeaders; } }
		/// <summary>
		/// Each read builds a new texture with only the PNG's size and blank pixels, unlike Unity,
		/// which decodes the image.
		/// </summary>
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		public AssetBundle assetBundle { get { return AssetBundle.CreateFromMemoryImmediate(bytes); } }
		/// <summary>
		/// Does nothing, so a fetch that is still running keeps going, unlike Unity, where Dispose
		/// aborts the download.
		/// </summary>
		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	// Pixels are kept in memory (row 0 at the bottom); nothing is drawn, so ReadPixels leaves them as they are.
	public class Texture2D : Texture
	{
		Color[] m_Pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			this.format = format;
			m_Pixels = new Color[width * height];
		}

		/// <summary>
		/// Coordinates out of range are always clamped to the edge, whereas Unity wraps or clamps
		/// them by the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
		}
		public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
			return r;
		}
		public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		/// <summary>
		/// The Apply overloads do nothing, whereas Unity uploads the pixels to the GPU; reads here
		/// see SetPixel changes at once.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = new Color[width * height]; return true; }

		// Only the size is read from a PNG; the pixels stay blank.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			Resize(BigEndian(data, 16), BigEndian(data, 20));
			return true;
		}
		static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = m_Height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < m_Width; x++) { Color32 c = m_Pixels[y * m_Width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = { 0, 0, 0, 0, 0, 0, 0, 0, 8, 6, 0, 0, 0 };
			PutBigEndian(ihdr, 0, (uint)m_Width);
			PutBigEndian(ihdr, 4, (uint)m_Height);
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void PutBigEndian(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length], word = new byte[4];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			Array.Copy(data, 0, body, 4, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte x in body) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
			PutBigEndian(word, 0, (uint)data.Length);
			s.Write(word, 0, 4);
			s.Write(body, 0, body.Length);
			PutBigEndian(word, 0, ~crc);
			s.Write(word, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which
		/// pools temporary textures for reuse.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
		/// <summary>
		/// Allocates nothing and always reports success, whereas Unity creates the GPU resource.
		/// </summary>
		public bool Create() { return true; }
		public void Release() { }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Always returns a shader with the name asked for, unlike Unity, which returns null for a
		/// name it can't find.
		/// </summary>
		public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; color = Color.white; }
		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			name = source.name;
		}
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		T Get<T>(string name, T fallback) { object v; return m_Properties.TryGetValue(name, out v) && v is T ? (T)v : fallback; }
		/// <summary>
		/// True only for properties set on this material, whereas Unity asks whether the shader
		/// declares the property.
		/// </summary>
		public bool HasProperty(string propertyName) { return m_Properties.ContainsKey(propertyName); }
		public void SetInt(string propertyName, int value) { m_Properties[propertyName] = value; }
		public int GetInt(string propertyName) { return Get(propertyName, 0); }
		public void SetFloat(string propertyName, float value) { m_Properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetColor(string propertyName, Color value) { m_Properties[propertyName] = value; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetTexture(string propertyName, Texture value) { m_Properties[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_Properties[propertyName + "_ST.offset"] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_ST.offset", Vector2.zero); }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_Properties[propertyName + "_ST.scale"] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_ST.scale", Vector2.one); }
	}

	public class Mesh : Object
	{
		/// <summary>
		/// The arrays are stored and returned as they are, so writing to an element changes the
		/// mesh, whereas Unity's getters hand out copies.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; }
		/// <summary>
		/// Leaves normals unchanged, unlike Unity, which computes them from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd)); }
		/// <summary>
		/// Gives the same straight line as Linear, unlike Unity, which eases in and out with flat
		/// tangents at both ends.
		/// </summary>
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) { return Linear(timeStart, valueStart, timeEnd, valueEnd); }

		// Straight lines between keys.
		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
			return keys[keys.Length - 1].value;
		}
	}
}
