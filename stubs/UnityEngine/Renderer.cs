// Stand-in for UnityEngine.Renderer (engine not available here): keeps the values set on it and draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool m_enabled = true;
		private Material m_material;
		private Material[] m_materials;

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public bool isVisible
		{
			get { return false; }
		}

		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }

		// Unity hands out the renderer's own instance of its material; here one is made on first use.
		public Material material
		{
			get
			{
				if (m_material == null)
				{
					m_material = new Material();
				}
				return m_material;
			}
			set { m_material = value; }
		}

		public Material sharedMaterial
		{
			get { return m_material; }
			set { m_material = value; }
		}

		public Material[] materials
		{
			get
			{
				if (m_materials == null)
				{
					m_materials = new Material[] { material };
				}
				return m_materials;
			}
			set { m_materials = value; }
		}

		public Material[] sharedMaterials
		{
			get { return materials; }
			set { m_materials = value; }
		}
	}
}
