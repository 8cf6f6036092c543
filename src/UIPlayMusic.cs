/*
 * Shows the current track's title, difficulty and level, and a progress bar driven by the note
 * manager's playback time. UINoteManager's static events start, stop and reset the bar, and
 * onChangeTrack refreshes the labels when a multi-track run moves to the next song. Campaign mode
 * measures progress against the track's halfPlayTime instead of its full playTime.
 */
using UnityEngine;
using PriveRen;

/// <summary>
/// 재생 중인 음악의 정보를 보여준다.
/// </summary>
public class UIPlayMusic : MonoBehaviour {

    public TextMesh musicTitle;
    public TextMesh musicLevel;
    public SpriteFilled musicTimeLine;

    /// <summary>
    /// Set by OnPlay and OnChangeTrack, cleared by OnStop, OnInit and OnDisable.
    /// </summary>
    bool m_playing;
    /// <summary>
    /// Seconds the bar treats as 100%.
    /// </summary>
    float m_playTime;
    /// <summary>
    /// Seconds since the last bar refresh.
    /// </summary>
    float m_updateTime;

	UINoteManager m_noteMgr;

    // Use this for initialization
    void Start ()
    {
        m_noteMgr = UIPlaySceneManager.instance.noteManager;
        musicTimeLine.fillAmount = 0f;

        // Tutorial mode shows fixed labels and ignores the current music data.
        if (PlayInfo.gameMode == GameMode.TUTORIAL)
        {
            musicTitle.text = "TUTORIAL";
            musicLevel.text = "EASY Lv.1";
        }
        else if(PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null)
        {
            musicTitle.text = PlayInfo.curMusic.music.titleOnly;
            musicLevel.text = string.Format("{0} Lv.{1}", PlayInfo.curMusic.note.ToString(), PlayInfo.curMusic.note.level);
        }
	}

    void OnEnable()
    {
        UINoteManager.onInit += OnInit;
        UINoteManager.onPlay += OnPlay;
        UINoteManager.onStop += OnStop;
        UINoteManager.onChangeTrack += OnChangeTrack;
    }

    void OnDisable()
    {
        UINoteManager.onInit -= OnInit;
        UINoteManager.onPlay -= OnPlay;
        UINoteManager.onStop -= OnStop;
        UINoteManager.onChangeTrack -= OnChangeTrack;

        m_playing = false;
    }

    void Update()
    {
        if (m_playing)
        {
            m_updateTime += Time.deltaTime;
            // The bar is refreshed at most once a second, e.g. 30 s into a 120 s track gives 0.25.
            if (m_updateTime >= 1f)
            {
                musicTimeLine.fillAmount = m_noteMgr.currentTime / m_playTime;
                m_updateTime = 0f;
            }
        }
    }

    void OnPlay()
    {
        m_playing = true;
        m_updateTime = 0f;
    }

    void OnStop()
    {
        m_playing = false;
    }

    void OnInit()
    {
        if(PlayInfo.gameMode == GameMode.CAMPAIGN)
        {
            // Campaign plays only half the track, so the bar fills at halfPlayTime.
            m_playTime = PlayInfo.curMusic.noteTrack.halfPlayTime;
        }
        else
        {
            m_playTime = PlayInfo.curMusic.noteTrack.playTime;
        }
        // Waits for onPlay before the bar starts moving again.
        m_playing = false;
        musicTimeLine.fillAmount = 0f;
    }

    void OnChangeTrack()
    {
        if (PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null)
        {
            musicTitle.text = PlayInfo.curMusic.music.titleOnly;
            musicLevel.text = string.Format("{0} Lv.{1}", PlayInfo.curMusic.note.ToString(), PlayInfo.curMusic.note.level);
            musicTimeLine.fillAmount = 0f;
            // A track change starts the bar at once without waiting for onPlay.
            m_playing = true;
            m_updateTime = 0f;

            if (PlayInfo.gameMode == GameMode.CAMPAIGN)
            {
                m_playTime = PlayInfo.curMusic.noteTrack.halfPlayTime;
            }
            else
            {
                m_playTime = PlayInfo.curMusic.noteTrack.playTime;
            }
        }
    }
}
