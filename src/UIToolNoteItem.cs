/*
 * Note file entry that shows the file name without folder or extension, keeps the full path as its
 * string form, and reports clicks to its UIToolMenu.
 */
using UnityEngine;

public class UIToolNoteItem : MonoBehaviour {

	public UILabel labelName;

	public UISprite spriteFrame;
	public UISprite spriteSelected;

	private UIToolMenu m_manager;
	private string m_notePath;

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
		m_manager.OnNoteSelected(this);
	}

	public void InitItem(UIToolMenu mgr, string path)
	{
		m_manager = mgr;
		m_notePath = path;
		path = path.Substring(path.LastIndexOf('/') + 1);

		// For example, easy.bytes is shown as easy.
		labelName.text = path.Substring(0, path.LastIndexOf('.'));
	}
}
