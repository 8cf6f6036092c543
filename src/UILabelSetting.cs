/*
 * Adjusts a label's scale and spacing per language. Awake records the label's own settings as the
 * fallback. When the Localization language has changed since the last apply, OnEnable picks the
 * entry whose SystemLanguage name matches it, or else the fallback, and applies it.
 */
using UnityEngine;


public class UILabelSetting : MonoBehaviour
{
	[System.Serializable]
	public class LabelSet
	{
		public SystemLanguage	systemLanguage;
		public int			spacingX;
		public int			spacingY;
		public Vector3		scale = Vector3.one;
	}

	public LabelSet[]		labelSet;

	UILabel		m_label;
	string		m_language;
	LabelSet	m_origin;

	void Awake()
	{
		if(m_origin == null)
			m_origin = new LabelSet();

		m_label = GetComponent<UILabel>();
		if(m_label != null)
		{
			m_origin.scale = m_label.transform.localScale;
			m_origin.spacingX = m_label.spacingX;
			m_origin.spacingY = m_label.spacingY;
		}
		m_language = string.Empty;
	}

	void OnEnable()
	{
		if(m_label == null)
			return;

		// Skips the work when this language was already applied on an earlier enable.
		if(m_language == Localization.language)
			return;

		LabelSet setting = m_origin;
		for(int i=0; i<labelSet.Length; i++)
		{
			if(labelSet[i].systemLanguage.ToString() == Localization.language)
			{
				setting = labelSet[i];
				break;
			}
		}

		// A scale with a zero or negative x or y is not applied, so such an entry keeps the
		// current scale.
		if(setting.scale.x > 0 && setting.scale.y > 0 && m_label.transform.localScale != setting.scale)
		{
			m_label.transform.localScale = setting.scale;
		}

		if(m_label.spacingX != setting.spacingX)
		{
			m_label.spacingX = setting.spacingX;
		}
		
		if(m_label.spacingY != setting.spacingY)
		{
			m_label.spacingY = setting.spacingY;
		}

		m_language = Localization.language;
	}
}
