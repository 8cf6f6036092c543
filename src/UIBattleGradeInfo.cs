/*
 * A popup that lists the point value for each battle grade type. OpenInfo fills the labels and
 * shows the panel. While it is enabled, the back button closes it, and disabling it runs the
 * caller's close callback.
 */
using UnityEngine;


public class UIBattleGradeInfo : UIPopupPanel
{
	System.Action	m_onClose = null;

	public UILabel[]	labelPoint = new UILabel[7];
	
	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		OpenTween(null);
	}
	
	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		if(m_onClose != null)
		{
			m_onClose();
		}
	}

	public void OpenInfo(System.Action callback)
	{
		m_onClose = callback;

		int count = 0;
		// Labels are filled in enum order with None skipped, so label 0 holds the first non-None
		// type.
		foreach (PriveRen.BattleGrade.Type type in System.Enum.GetValues(typeof(PriveRen.BattleGrade.Type)))
		{
			if(type == PriveRen.BattleGrade.Type.None)
				continue;

			// Grade types beyond the label count are logged as errors and not written.
			if(count < labelPoint.Length)
			{
				int point = PriveRen.GameApp.gradeTable.GetPoint((int)type, 1);
				labelPoint[count].text = point.ToString("N0");
			}
			else
			{
				Debug.LogError("invalid grade index");
			}

			count++;
		}

		gameObject.SetActive(true);
	}

	public void OnButtonClose()
	{
		CloseTween();
	}
}
