/*
 * List entry that shows a file's parent folder and file name, keeps the full path as its string
 * form, and marks selection through a sprite's visibility.
 */
using UnityEngine;

public class UIToolItem : MonoBehaviour {

	public UILabel labelName;

	public UISprite spriteFrame;
	public UISprite spriteSelected;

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
	}

	public void InitItem(UIToolMenu mgr, string path)
	{
		m_notePath = path;

		System.IO.FileInfo info = new System.IO.FileInfo(path);

		// For the path Notes/Song/easy.bytes the label becomes Song/easy.bytes.
		string chartName = info.DirectoryName.Substring( info.DirectoryName.LastIndexOf('/') + 1 );

		labelName.text = chartName + "/" + path.Substring(path.LastIndexOf('/') + 1);
	}
}
