/*
 * Enables or disables every stage of one step, depending on whether the step's date has arrived.
 * InitStep stores the date, copies it to each stage and applies today's date. While active, the
 * component follows date changes, and on re-enable it reapplies today once a date has been set.
 */
using System;
using UnityEngine;
using PriveRen;

public class UIConcoursStep : MonoBehaviour
{
	public UIConcoursStage[] stage;

	private DateTime m_stepDay = DateTime.MinValue;

	void OnEnable()
	{
		FestivalManager.onChageDate += OnChageDate;
		if (m_stepDay != DateTime.MinValue) {
			OnChageDate(FestivalManager.GetToday());
		}
	}

	void OnDisable()
	{
		FestivalManager.onChageDate -= OnChageDate;
	}

	public void InitStep(DateTime dt)
	{
		m_stepDay = dt;
		for (int i = 0; i < stage.Length; i++) {
			stage[i].dateTime = m_stepDay;
		}
		OnChageDate(FestivalManager.GetToday());
	}

	public void UpdateStage()
	{
		for (int i = 0; i < stage.Length; i++) {
			stage[i].UpdateStage();
		}
	}

	public void SetStage(int index, int stageid)
	{
		// Indexes at or beyond the stage count are ignored.
		if (index < stage.Length) {
			stage[index].SetStage(stageid);
		}
	}

	private void OnChageDate(DateTime today)
	{
		// A step dated after today stays locked; the same day or earlier unlocks all its stages.
		if (m_stepDay > today) {
			for (int i = 0; i < stage.Length; i++) {
				stage[i].isEnabled = false;
			}
		} else {
			for (int i = 0; i < stage.Length; i++) {
				stage[i].isEnabled = true;
			}
		}
	}
}
