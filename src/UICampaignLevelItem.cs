/*
 * Shows one row of the campaign level list. SetData copies a prepared ItemData into the labels,
 * slider and markers, and the button reports this row's level through the static onClick event.
 */
using UnityEngine;
using System;

public class UICampaignLevelItem : MonoBehaviour
{
	public UILabel			labelLevel;
	public UILabel			labelClear;
	public UISlider			sliderObjective;
	public UILabel			labelObjective;
	public GameObject		currentObject;
	public GameObject		lockObject;

	private int				m_level;

	/// <summary>
	/// Static, so one subscriber hears clicks from every row.
	/// </summary>
	public static event Action<int> onClick;

	public void SetData(UICampaignLevelPanel.ItemData data)
	{
		m_level = data.level;
		labelLevel.text = data.levelText;
		labelClear.text = data.clearText;
		labelObjective.text = data.objectiveText;
		sliderObjective.value = data.objectiveProgress;
		currentObject.SetActive(data.isCurrentLevel);
		lockObject.SetActive(data.isLock);
	}

	public void OnButtonMusicList()
	{
		if (onClick != null)
		{
			onClick(m_level);
		}
	}
}
