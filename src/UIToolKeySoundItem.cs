/*
 * Key-sound list entry that holds a path and its loaded clip; a click raises the static onSelected
 * event, and selection shows as a sprite's visibility.
 */
using UnityEngine;

public class UIToolKeySoundItem : MonoBehaviour {

	public static event System.Action<UIToolKeySoundItem> onSelected;

	public UILabel labelName;

	public UISprite spriteFrame;
	public UISprite spriteSelected;

	private string m_soundPath;
	private AudioClip m_audioClip;

	public bool selected {
		get { return spriteSelected.enabled; }
		set { spriteSelected.enabled = value; }
	}

	public string soundFile {
		get { return m_soundPath; }
	}

	public AudioClip clip {
		get { return m_audioClip; }
	}

	void Start () {
		selected = false;
	}

	void OnClick()
	{
		if (onSelected != null)
			onSelected(this);
	}

	public void InitItem(string path, AudioClip clip)
	{
		m_soundPath = path;
		m_audioClip = clip;

		path = path.Substring(path.LastIndexOf('/') + 1);

		labelName.text = path.Substring(0, path.LastIndexOf('.'));
	}
}
