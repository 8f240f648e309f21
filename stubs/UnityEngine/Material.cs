// Stand-in for UnityEngine.Material (Unity engine): named properties kept in a dictionary, no drawing.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		internal readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			if (source == null) return;
			shader = source.shader;
			name = source.name;
			foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value;
			renderQueue = source.renderQueue;
		}
		/// <summary>
		/// contents is ignored and the shader is just named Custom; Unity compiles the shader from
		/// that source.
		/// </summary>
		public Material(string contents) { shader = new Shader { name = "Custom" }; }

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		/// <summary>
		/// Fixed at one pass; Unity returns the number of passes of the shader.
		/// </summary>
		public int passCount { get { return 1; } }

		T Get<T>(string key, T def) { return key != null && m_Props.TryGetValue(key, out object v) && v is T t ? t : def; }
		/// <summary>
		/// Answers from the values set so far plus _Color and _MainTex; Unity asks whether the
		/// shader declares the property.
		/// </summary>
		public bool HasProperty(string propertyName) { return m_Props.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex"; }
		public void SetColor(string propertyName, Color color) { m_Props[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, new Color(1f, 1f, 1f, 1f)); }
		public void SetVector(string propertyName, Vector4 vector) { m_Props[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { return Get(propertyName, new Vector4(0f, 0f, 0f, 0f)); }
		public void SetFloat(string propertyName, float value) { m_Props[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetInt(string propertyName, int value) { m_Props[propertyName] = (float)value; }
		public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }
		public void SetTexture(string propertyName, Texture texture) { m_Props[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_Props[propertyName + "#offset"] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "#offset", new Vector2(0f, 0f)); }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_Props[propertyName + "#scale"] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "#scale", new Vector2(1f, 1f)); }
		public void CopyPropertiesFromMaterial(Material mat) { if (mat != null) foreach (var kv in mat.m_Props) m_Props[kv.Key] = kv.Value; }
		public string[] shaderKeywords { get; set; } = new string[0];
		public void EnableKeyword(string keyword) { if (System.Array.IndexOf(shaderKeywords, keyword) < 0) shaderKeywords = new List<string>(shaderKeywords) { keyword }.ToArray(); }
		public void DisableKeyword(string keyword) { shaderKeywords = System.Array.FindAll(shaderKeywords, k => k != keyword); }
	}
}
