// Stand-in for UnityEngine.Behaviour (engine not available here): a component that can be enabled and disabled;
// changing enabled sends OnEnable/OnDisable through EngineLoop.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_EnabledSelf = true;

		public bool enabled
		{
			get { return m_EnabledSelf; }
			set
			{
				if (m_EnabledSelf == value)
				{
					return;
				}
				m_EnabledSelf = value;
				EngineLoop.RefreshComponent(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_EnableSent; }
		}
	}
}
