/*
 * Lists the audio files in a platform-dependent KeySounds folder as a grid of pooled items, each
 * holding a loaded clip. Enabling rebuilds the list and subscribes to the items' static click
 * event; a click plays that clip and records its path. Disabling unsubscribes, clears the
 * selection and stops playback.
 */
using UnityEngine;
using System.Collections.Generic;
using PriveRen;

public class UIToolKeySoundList : MonoBehaviour {

	public GameObject itemPrefab;
	public UIGrid itemGrid;

	private UIToolKeySoundItem m_selectItem = null;
	private AudioSource m_audio;

	/// <summary>
	/// Keeps the last picked path after either button hides the list.
	/// </summary>
	public string touchSoundFile {
		get;
		private set;
	}

	private List<UIToolKeySoundItem> m_sounds = new List<UIToolKeySoundItem>();

	void Awake()
	{
		m_audio = GetComponent<AudioSource>();
	}

	public void OnEnable()
	{
		UIToolKeySoundItem.onSelected += OnSelectedItem;

		UpdateList();
	}

	public void OnDisable()
	{
		if (m_selectItem != null)
		{
			m_selectItem.selected = false;
			m_selectItem = null;
		}

		UIToolKeySoundItem.onSelected -= OnSelectedItem;

		if (m_audio.isPlaying)
			m_audio.Stop();

		m_audio.clip = null;
	}

	public string GetSoundPath()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			string assetPath = Application.persistentDataPath;
			assetPath = assetPath.Substring(0, assetPath.LastIndexOf('/'));
			return System.IO.Path.Combine(assetPath, "KeySounds");			
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			string assetPath = Application.dataPath;
			// Cuts the trailing /Data and then the app bundle folder to reach the folder that
			// holds Documents.
			assetPath = assetPath.Substring(0, assetPath.Length - 5);
			assetPath = assetPath.Substring(0, assetPath.LastIndexOf('/'));
			string documents = System.IO.Path.Combine(assetPath, "Documents");
			return System.IO.Path.Combine(documents, "KeySounds");
		}

		string currentDir = System.IO.Directory.GetCurrentDirectory();

		return System.IO.Path.Combine(currentDir, "KeySounds");
	}

	void UpdateList()
	{
		string strPath = GetSoundPath();

		// Hides every pooled item; only those reused below are shown again.
		foreach(UIToolKeySoundItem soundItem in m_sounds)
		{
			soundItem.gameObject.SetActive(false);
		}

		Transform trans = itemGrid.transform;

		// A missing folder yields no items rather than an exception.
		string[] filenames = System.IO.Directory.Exists(strPath) ? System.IO.Directory.GetFiles(strPath, "*.*") : new string[0];
		int index = 0;
		foreach(var path in filenames)
		{
			string url = "file://" + path;
			var clip = GetSound(path);
			// Files that fail to load are skipped without using a pool slot.
			if (clip == null)
				continue;

			UIToolKeySoundItem item = null;
			if (index < m_sounds.Count)
			{
				item = m_sounds[index];
				item.gameObject.SetActive(true);
			}
			else
			{
				GameObject obj = (GameObject)Instantiate(itemPrefab, Vector3.zero, Quaternion.identity);
				Transform tr = obj.transform;
				tr.parent = trans;
				tr.localScale = Vector3.one;

				item = obj.GetComponent<UIToolKeySoundItem>();
				m_sounds.Add(item);
			}

			item.InitItem(url, clip);
			index++;
		}

		itemGrid.Reposition();
	}

	AudioClip GetSound(string filename)
	{
		string path = "file://" + filename;
		AudioClip clip = null;
		WWW www = new WWW(path);

		// Spins until the request finishes, blocking the frame, so the clip is either ready or
		// null on return.
		while(www.isDone == false){}

		if (string.IsNullOrEmpty(www.error))
		{
			clip = www.GetAudioClip(false, false);
		}

		www.Dispose();
		return clip;
	}

	void OnSelectedItem(UIToolKeySoundItem item)
	{
		if (m_selectItem != null)
			m_selectItem.selected = false;

		if (m_audio.isPlaying)
			m_audio.Stop();

		m_audio.clip = item.clip;
		m_audio.Play();

		touchSoundFile = item.soundFile;
		m_selectItem = item;
		m_selectItem.selected = true;
	}

	public void OnButtonSelect()
	{
		gameObject.SetActive(false);
	}

	public void OnButtonCancel()
	{
		gameObject.SetActive(false);
	}
}
