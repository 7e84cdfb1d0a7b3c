// Stand-in for the Unity engine: renderers, materials, shaders, lights and the render settings (plain data holders; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A shader, known by name only.
	/// </summary>
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	/// <summary>
	/// A material: a shader and named colours, floats, vectors and textures.
	/// </summary>
	public class Material : Object
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, object> p in source.properties)
				properties[p.Key] = p.Value;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		private T Get<T>(string key)
		{
			object v;
			return properties.TryGetValue(key, out v) && v is T ? (T)v : default(T);
		}

		public void SetColor(string key, Color value) { properties[key] = value; }
		public Color GetColor(string key) { return properties.ContainsKey(key) ? Get<Color>(key) : Color.white; }
		public void SetFloat(string key, float value) { properties[key] = value; }
		public void SetVector(string key, Vector4 value) { properties[key] = value; }
		public void SetTexture(string key, Texture value) { properties[key] = value; }
		public Texture GetTexture(string key) { return Get<Texture>(key); }
		public void SetTextureOffset(string key, Vector2 value) { properties[key + "_ST_offset"] = value; }
		public void SetTextureScale(string key, Vector2 value) { properties[key + "_ST_scale"] = value; }
	}

	/// <summary>
	/// Per-renderer overrides of material values; kept as data.
	/// </summary>
	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void AddColor(string key, Color value) { values[key] = value; }
		public void AddFloat(string key, float value) { values[key] = value; }
		public void Clear() { values.Clear(); }
	}

	/// <summary>
	/// Base of every renderer: on/off and its materials. `material` gives this renderer its own copy
	/// (a copied renderer shares the materials until then).
	/// </summary>
	public class Renderer : Component
	{
		private Material[] shared = { new Material((Shader)null) };
		private readonly bool[] ownCopy = new bool[1];
		private MaterialPropertyBlock block = new MaterialPropertyBlock();
		public bool enabled = true;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { shared = new[] { value }; ownCopy[0] = false; }
		}

		public Material material
		{
			get { return materials.Length > 0 ? shared[0] : null; }
			set { shared = new[] { value }; ownCopy[0] = true; }
		}

		public Material[] materials
		{
			get
			{
				if (!ownCopy[0])
				{
					Material[] copy = new Material[shared.Length];
					for (int i = 0; i < shared.Length; i++)
						copy[i] = shared[i] == null ? null : new Material(shared[i]);
					shared = copy;
					ownCopy[0] = true;
				}
				return shared;
			}
			set { shared = value; ownCopy[0] = true; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			block = properties;
		}
	}

	/// <summary>
	/// Draws a mesh (nothing is drawn here).
	/// </summary>
	public class MeshRenderer : Renderer
	{
	}

	/// <summary>
	/// Draws a skinned mesh (nothing is drawn here).
	/// </summary>
	public class SkinnedMeshRenderer : Renderer
	{
	}

	/// <summary>
	/// Draws a line through points (nothing is drawn here).
	/// </summary>
	public class LineRenderer : Renderer
	{
	}

	/// <summary>
	/// A light: colour and intensity.
	/// </summary>
	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	/// <summary>
	/// How fog thickens with distance.
	/// </summary>
	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}

	/// <summary>
	/// Scene-wide lighting and fog values.
	/// </summary>
	public static class RenderSettings
	{
		public static Color ambientLight;
		public static bool fog;
		public static Color fogColor;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogDensity;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
	}
}
