// Stand-in for NGUI's UILocalize (NGUI not available here): sets its label's text from a Localization key when it starts, when re-enabled and when the language changes.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	/// <summary>
	/// When empty, the label's text is taken as the key.
	/// </summary>
	public string key;

	private bool m_started;

	public string value
	{
		set
		{
			UILabel[] labels = GetComponents<UILabel>();
			if (labels != null && labels.Length > 0)
			{
				labels[0].text = value;
			}
		}
	}

	private void OnEnable()
	{
		Localization.onLocalize += OnLocalize;
		if (m_started)
		{
			OnLocalize();
		}
	}

	private void OnDisable()
	{
		Localization.onLocalize -= OnLocalize;
	}

	private void Start()
	{
		m_started = true;
		OnLocalize();
	}

	private void OnLocalize()
	{
		if (string.IsNullOrEmpty(key))
		{
			UILabel[] labels = GetComponents<UILabel>();
			if (labels != null && labels.Length > 0)
			{
				key = labels[0].text;
			}
		}
		if (!string.IsNullOrEmpty(key))
		{
			value = Localization.Get(key);
		}
	}
}
