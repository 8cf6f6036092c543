using UnityEngine;
using PriveRen;

/// <summary>The chart tool's play display: the current combo and the last judgement.</summary>
public class TUserInterface : MonoBehaviour
{
	public UILabel comboLabel;
	public UILabel decideLabel;

	public void SetCombo(int combo)
	{
		comboLabel.text = combo > 0 ? combo.ToString() : string.Empty;
	}

	public void SetDecide(NoteDecision decide)
	{
		decideLabel.text = decide != NoteDecision.NONE ? decide.ToString() : string.Empty;
	}
}
