// Stand-in for UnityEngine.Material (engine not available here): keeps the properties set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

		public Material()
		{
			name = "";
		}

		public Material(Material source)
		{
			name = source.name;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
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

		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		/// <summary>
		/// True only for a property set on this material or copied from its source; Unity answers
		/// from the material's shader, so a shader property that was never set reads as absent
		/// here.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return m_floats.ContainsKey(propertyName) || m_colors.ContainsKey(propertyName) || m_textures.ContainsKey(propertyName);
		}

		public float GetFloat(string propertyName)
		{
			float value;
			return m_floats.TryGetValue(propertyName, out value) ? value : 0f;
		}

		public void SetFloat(string propertyName, float value)
		{
			m_floats[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			Color value;
			return m_colors.TryGetValue(propertyName, out value) ? value : Color.white;
		}

		public void SetColor(string propertyName, Color value)
		{
			m_colors[propertyName] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture value;
			return m_textures.TryGetValue(propertyName, out value) ? value : null;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			m_textures[propertyName] = value;
		}
	}
}
