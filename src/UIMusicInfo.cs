/*
 * Popup that shows a song's title, artist and BPM, plus one difficulty's level, note count and
 * mode, and plays that song as a preview through the main scene's sound player. OpenMusic records
 * what that player was playing before. OnClose, which is also hooked to the back button while
 * enabled, restores it, or the background music when nothing was recorded, then starts the close
 * tween. The close callback runs once, from OnDisable.
 */
using UnityEngine;
using System;

public class UIMusicInfo : UIPopupPanel
{
    public UILabel musicTitle;
    public UILabel musicArtist;
    public UILabel musicBPM;
    public UILabel musicLevel;
    public UILabel musicNotes;
    public UILabel musicDifficult;
    public UITexture texture;
    
    private UIMainSound m_mainSound;
    
    private Action m_onClose;

    /// <summary>
    /// Captured before the preview starts so that OnClose can restore it; null means it falls back
    /// to PlayBGM.
    /// </summary>
    private PriveRen.Music m_prevMusic;

    void OnEnable()
    {
        UISceneManager.onBackButton += OnClose;
        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnClose;
        if (m_onClose != null)
        {
            m_onClose();
            m_onClose = null;
        }
        m_prevMusic = null;
        // Only OnClose restores the earlier music; disabling clears these references without
        // touching playback.
        m_mainSound = null;
    }

    public void OpenMusic(PriveRen.Music music, PriveRen.Note note, Action onClose)
    {
        if (music == null || note == null)
        {
            Debug.LogWarning("Invalid music or note");
            return;
        }
        
        m_onClose = onClose;
        
        musicTitle.text = music.titleOnly;
        musicArtist.text = music.artist;
        musicBPM.text = music.bpm;
        musicLevel.text = note.level.ToString();
        musicNotes.text = note.noteCount.ToString();
        musicDifficult.text = note.musicMode.ToString();
        musicDifficult.color = PriveRen.MusicModeExtensions.ToColor(note.musicMode);
		texture.mainTexture = music.texture;
        
        // Reset so that a panel opened outside the main scene plays nothing and OnClose skips
        // restoring.
        m_mainSound = null;
        if (UIMainSceneManager.instance != null)
        {
            m_mainSound = UIMainSceneManager.instance.mainSound;
            m_prevMusic = m_mainSound.curMusic;
        }
        // Activating first runs OnEnable and its open tween; the preview starts afterwards.
        gameObject.SetActive(true);
        
        if (m_mainSound != null)
        {
            m_mainSound.Play(music);
        }
	}

    public void OnClose()
    {
        if (m_mainSound != null)
        {
            if (m_prevMusic != null)
            {
                m_mainSound.Play(m_prevMusic);
            }
            else
            {
                m_mainSound.PlayBGM();
            }
            m_prevMusic = null;
            m_mainSound = null;
        }

        CloseTween();
    }
}
