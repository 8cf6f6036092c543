// Stand-in for NGUI's UIInput (NGUI not available here): a text field whose value shows in its label; onChange and onSubmit run with current set.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] private string mValue = string.Empty;

	public bool isSelected { get; set; }

	/// <summary>
	/// A change shows in the label and runs onChange.
	/// </summary>
	public string value
	{
		get { return mValue; }
		set
		{
			string text = value ?? string.Empty;
			if (text == mValue)
			{
				return;
			}
			mValue = text;
			if (label != null)
			{
				label.text = text;
			}
			UIInput before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	/// <summary>
	/// The player pressed Enter: runs onSubmit with current set.
	/// </summary>
	public void Submit()
	{
		UIInput before = current;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = before;
	}
}
