/*
 * Passes combo changes from PlayScore to the combo number effect and, at milestones, to both bonus
 * effects, while onInit resets all three.
 */
using UnityEngine;

using PriveRen;

public class UIPlayCombo : MonoBehaviour {

	public UIPlayComboEffect comboEffect;
	public UIPlayComboBonus comboBonus01;
	public UIPlayComboBonus comboBonus02;

	void OnEnable ()
	{
		UINoteManager.onInit += OnInit;	
		PlayScore.onComboEvent += OnChangeCombo;
	}
	
	void OnDisable ()
	{
		UINoteManager.onInit -= OnInit;		
		PlayScore.onComboEvent -= OnChangeCombo;
	}
	
	private void OnInit()
	{
		comboEffect.Init ();
		comboBonus01.Init();
		comboBonus02.Init();
	}

	public void OnChangeCombo(int combo)
	{
		comboEffect.SetCombo (combo);
		if(combo > 0)
		{
			// The milestones are 50 and every multiple of 100, so 100 and 200 trigger a bonus but
			// 150 does not.
			if(combo == 50 || combo % 100 == 0)
			{
				comboBonus01.SetComboBonus(combo);
				comboBonus02.SetComboBonus(combo);
			}
		}
	}
}
