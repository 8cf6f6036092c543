/*
 * Tool screen that lists song folders under a platform-dependent Notes directory and, for the
 * chosen song, its .bytes note files. Music and note entries are pooled item objects that call
 * back OnMusicSelected and OnNoteSelected. Picking a note enables the two play buttons, which pass
 * the note path to PlayInfo.InitTool and load a play scene asynchronously with UI input turned
 * off. A separate path downloads an asset bundle to load tables before it starts the play scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using PriveRen;

public class UIToolMenu : MonoBehaviour {

	public GameObject MusicItemPrefab;
	public GameObject NoteItemPrefab;

	public UIInputWait inputWait;
	public UITable musicTable;
	public UITable noteTable;

	public UIButton buttonTopDown;
	public UIButton buttonCircle;
    public UIToggle toggleHalfMode;

	private UIToolMusicItem m_selectedMusic;
	private UIToolNoteItem m_selectedNote;

	private List<UIToolMusicItem> m_musics = new List<UIToolMusicItem>();
	private List<UIToolNoteItem> m_notes = new List<UIToolNoteItem>();

	void Awake()
	{
		GameTools.ScreenWidthAdjustment(gameObject);
	}

	void Start () {
		UpdateMusic();
	}

	void StartGameUpdate()
	{
		// When the tables are already loaded, the download is skipped and the play scene loads at
		// once.
		if (!GameApp.isInitTable)
		{
			string path = GameApp.GetUpdateURL(Me.assetVersion);
			// Version 1 is passed as the cache version, so a bundle already in the cache is reused
			// instead of downloaded again.
			WWW www = WWW.LoadFromCacheOrDownload(path, 1);
			StartCoroutine(WaitForRequest(www, OnUpdateComplete));
		}
		else
			OnUpdateComplete(null);
	}

	IEnumerator WaitForRequest(WWW www, System.Action<string> onComplete)
	{
		yield return www;
		// Waits one more second after the download before checking the result.
		yield return new WaitForSeconds(1);

		if (www.error == null)
		{
			if (www.assetBundle != null)
			{
				yield return StartCoroutine(GameApp.LoadTable(www.assetBundle));
				// Unload(false) frees the bundle but keeps the objects already loaded from it.
				www.assetBundle.Unload( false );
				onComplete(null);
			}
			else
			{
				Debug.LogError("어셋번들 생성에 실패했습니다.");
				onComplete("assetBundle load error");
			}
		}
		else
		{
			Debug.LogError("어셋번들 파일을 찾을수 없습니다.");
			onComplete("assetBundle file note found");
		}
	}

	void OnUpdateComplete(string error)
	{
		LoadLevel("PlayScene");
	}

	public string GetNotePath()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			string assetPath = Application.persistentDataPath;
			assetPath = assetPath.Substring(0, assetPath.LastIndexOf('/'));
			return System.IO.Path.Combine(assetPath, "Notes");			
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			string assetPath = Application.dataPath;
			assetPath = assetPath.Substring(0, assetPath.Length - 5);
			assetPath = assetPath.Substring(0, assetPath.LastIndexOf('/'));
			string documents = System.IO.Path.Combine(assetPath, "Documents");
			return System.IO.Path.Combine(documents, "Notes");
		}

		string currentDir = System.IO.Directory.GetCurrentDirectory();

		return System.IO.Path.Combine(currentDir, "Notes");
	}

	public void UpdateMusic()
	{
		string strPath = GetNotePath();

		foreach(UIToolMusicItem item in m_musics)
		{
			item.gameObject.SetActive(false);
		}

		if (m_selectedMusic != null)
		{
			m_selectedMusic.selected = false;
			m_selectedMusic = null;
		}


		foreach(UIToolNoteItem note in m_notes)
		{
			note.gameObject.SetActive(false);
		}

		if (m_selectedNote != null)
		{
			m_selectedNote.selected = false;
			m_selectedNote = null;
		}

		// The play buttons stay disabled until a note is picked again.
		buttonCircle.isEnabled = buttonTopDown.isEnabled = false;


		Transform trans = musicTable.transform;

		try
		{
			// Any IO failure, such as a missing Notes folder, is logged and stops the scan,
			// leaving whatever entries were filled so far.
			string[] directorys = System.IO.Directory.GetDirectories(strPath);
			for(int j = 0; j < directorys.Length; j++)
			{
				string path = directorys[j];

				UIToolMusicItem item = null;
				if (j < m_musics.Count)
				{
					item = m_musics[j];
					item.gameObject.SetActive(true);
				}
				else
				{
					GameObject obj = (GameObject)Instantiate(MusicItemPrefab, Vector3.zero, Quaternion.identity);
					Transform tr = obj.transform;
					tr.parent = trans;
					tr.localScale = Vector3.one;

					item = obj.GetComponent<UIToolMusicItem>();
					m_musics.Add(item);
				}

				// InitItem clears the reused item's note list before this folder's files are
				// added.
				item.InitItem(this, path);

				string[] filenames = System.IO.Directory.GetFiles(path, "*.bytes");

				foreach(var song in filenames)
				{
					item.AddNote(song);
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.Log(e.Message);
		}

		musicTable.Reposition();
		noteTable.Reposition();
	}

	public void OnButtonRefresh()
	{
		UpdateMusic();
	}

	public void OnBackButton()
	{
        SceneManager.LoadScene("MainScene");
    }

	public void OnExitButton()
	{
        SceneManager.LoadScene("MainScene");
    }

	public void OnCircleButton()
	{
		if (m_selectedNote != null)
		{
			// Starts with an empty stone list; this mode honours the half-mode toggle, while
			// top-down always passes false.
			PlayInfo.InitTool(m_selectedNote.ToString(), new List<Stone>(), toggleHalfMode.value );
			LoadLevel("PlayScene");
		}
	}

	IEnumerator LoadLevelAsync(string levelName)
	{
		yield return null;

		AsyncOperation async = SceneManager.LoadSceneAsync(levelName);
		yield return async;

		// After the scene has loaded, removes the StartGameUpdate wait event; PopEvent hides the
		// wait object if no other events remain.
		inputWait.PopEvent("StartGameUpdate");
	}

	public void OnTopDownButton()
	{
		if (m_selectedNote != null)
		{
			PlayInfo.InitTool(m_selectedNote.ToString(), new List<Stone>(), false);
			LoadLevel("TopPlayScene");
		}
	}

	void LoadLevel(string levelName)
	{
		// Turns input off the same way UIInputWait.LockInput does, so no further clicks arrive
		// during loading; nothing here turns it back on.
		UICamera mainCamera = UICamera.eventHandler;
		if (mainCamera != null)
		{
			mainCamera.useMouse = false;
			mainCamera.useTouch = false;
			mainCamera.useController = false;
		}

		StartCoroutine(LoadLevelAsync(levelName));
	}

	public void OnMusicSelected(UIToolMusicItem item)
	{
		// Clicking the song that is already selected does nothing, so the current note selection
		// stays.
		if (m_selectedMusic != item)
		{
			if (m_selectedMusic != null)
				m_selectedMusic.selected = false;

			m_selectedMusic = item;
			m_selectedMusic.selected = true;

			foreach(UIToolNoteItem note in m_notes)
			{
				note.gameObject.SetActive(false);
			}

			if (m_selectedNote != null)
			{
				m_selectedNote.selected = false;
				m_selectedNote = null;
			}

			Transform trans = noteTable.transform;

			for(int j = 0; j < item.noteList.Count; j++)
			{
				// Reuses pooled note items first and creates new ones only when the song has more
				// notes than the pool holds.
				if (j < m_notes.Count)
				{
					m_notes[j].InitItem(this, item.noteList[j]);
					m_notes[j].gameObject.SetActive(true);
				}
				else
				{
					GameObject obj = (GameObject)Instantiate(NoteItemPrefab, Vector3.zero, Quaternion.identity);
					Transform tr = obj.transform;
					tr.parent = trans;
					tr.localScale = Vector3.one;

					var noteItem = obj.GetComponent<UIToolNoteItem>();
					noteItem.InitItem(this, item.noteList[j]);
					m_notes.Add(noteItem);
				}
			}

			noteTable.Reposition();

			// A new song clears the note selection, so play stays disabled.
			buttonCircle.isEnabled = buttonTopDown.isEnabled = false;
		}
	}

	public void OnNoteSelected(UIToolNoteItem item)
	{
		if (m_selectedNote != null)
		{
			m_selectedNote.selected = false;
		}

		m_selectedNote = item;
		m_selectedNote.selected = true;

		// Any note selection enables both play modes.
		buttonCircle.isEnabled = buttonTopDown.isEnabled = true;
	}
}
