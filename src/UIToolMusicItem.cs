/*
 * Song folder entry that shows the folder's last path segment, holds the folder path and its note
 * file paths, and reports clicks to the UIToolMenu given in InitItem.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIToolMusicItem : MonoBehaviour {

	public UILabel labelName;

	public UISprite spriteFrame;
	public UISprite spriteSelected;

	private UIToolMenu m_manager;
	private string m_notePath;

	[HideInInspector]
	public List<string> noteList = new List<string>();

	public bool selected {
		get { return spriteSelected.enabled; }
		set { spriteSelected.enabled = value; }
	}

	public override string ToString()
	{
		return m_notePath;
	}

	void Start () {
		selected = false;
	}

	void OnClick()
	{
		m_manager.OnMusicSelected(this);
	}

	public void InitItem(UIToolMenu mgr, string path)
	{
		m_manager = mgr;
		m_notePath = path;
		labelName.text = path.Substring(path.LastIndexOf('/') + 1);

		// Clearing here lets a pooled item be reused for a different folder without keeping the
		// old notes.
		noteList.Clear();
	}

	public void AddNote(string path)
	{
		noteList.Add(path);
	}
}
