// Stand-in for Unity's rendering objects: renderers, materials, textures, sprites, meshes, cameras.
// Nothing is drawn; each keeps the state that the game sets and reads back.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Shader : Object
	{
		static readonly Dictionary<string, Vector4> s_globalVectors = new Dictionary<string, Vector4>();
		static readonly Dictionary<string, Texture> s_globalTextures = new Dictionary<string, Texture>();
		/// <summary>
		/// Find always gives a new shader with the name; Unity gives null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static void SetGlobalVector(string propertyName, Vector4 vec) { s_globalVectors[propertyName] = vec; }
		public static void SetGlobalTexture(string propertyName, Texture tex) { s_globalTextures[propertyName] = tex; }
		public static Vector4 GetGlobalVector(string propertyName) { return s_globalVectors.TryGetValue(propertyName, out Vector4 vec) ? vec : Vector4.zero; }
		public static Texture GetGlobalTexture(string propertyName) { return s_globalTextures.TryGetValue(propertyName, out Texture tex) ? tex : null; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();
		internal Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			if (source == null) return;
			shader = source.shader;
			name = source.name;
			foreach (var pair in source.m_properties) m_properties[pair.Key] = pair.Value;
		}
		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public int renderQueue { get; set; } = 2000;
		T Get<T>(string name, T fallback) { return m_properties.TryGetValue(name, out object v) && v is T t ? t : fallback; }
		public void SetColor(string name, Color value) { m_properties[name] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetFloat(string name, float value) { m_properties[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetTexture(string name, Texture value) { m_properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void EnableKeyword(string keyword) { m_properties["#" + keyword] = true; }
		public void DisableKeyword(string keyword) { m_properties.Remove("#" + keyword); }
		public bool IsKeywordEnabled(string keyword) { return m_properties.ContainsKey("#" + keyword); }
		public void SetTextureOffset(string name, Vector2 offset) { m_properties[name + "_ST_offset"] = offset; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST_offset", Vector2.zero); }
	}

	public class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();
		public void SetColor(string name, Color value) { m_properties[name] = value; }
		public void SetFloat(string name, float value) { m_properties[name] = value; }
		public void SetTexture(string name, Texture value) { m_properties[name] = value; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
	}

	public class Texture2D : Texture
	{
		byte[] m_data = new byte[0];
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// Only the bytes are kept, width and height stay as they were, and any non-empty data
		/// succeeds; Unity decodes the image, resizes the texture to it and fails on data it cannot
		/// decode.
		/// </summary>
		public bool LoadImage(byte[] data) { m_data = data ?? new byte[0]; return m_data.Length > 0; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}
		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool generateMips { get; set; } = true;
		public bool Create() { return true; }
		public void Release() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
		public Rect rect { get; internal set; }
		public Rect textureRect { get { return rect; } }
		public Vector4 border { get; }
		public Bounds bounds { get; internal set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// The pivot is ignored and the bounds are centred on zero and sized in pixels; Unity
			// divides by the pixels per unit, 100 by default, and shifts the bounds by the pivot.
			return new Sprite { texture = texture, rect = rect, bounds = new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0f)) };
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Color[] colors { get; set; } = new Color[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; normals = new Vector3[0]; triangles = new int[0]; colors = new Color[0]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void MarkDynamic() { }
	}

	public class Font : Object
	{
		public Material material { get; } = new Material((Shader)null);
	}

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public Material sharedMaterial { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { m_materials = new[] { value }; } }
		public Material material
		{
			// The getter returns the shared material itself, so a change reaches every renderer
			// that shares it; Unity's getter first replaces it with this renderer's own copy.
			get
			{
				if (m_materials.Length == 0 || m_materials[0] == null) m_materials = new[] { new Material((Shader)null) };
				return m_materials[0];
			}
			set { m_materials = new[] { value }; }
		}
		public Material[] sharedMaterials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
		public Material[] materials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public void SetPropertyBlock(MaterialPropertyBlock properties) { }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[0];
		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public Color startColor { get; set; }
		public Color endColor { get; set; }
		public bool useWorldSpace { get; set; } = true;
	}
}
