/*
 * Result screen for a replay. It fills the music, player and score widgets from the stored replay
 * and its player, not from the local user. The score counter's completion callback acts as the
 * gate: it stops the audio, shows the rank with its tween, and unlocks the Replay and Exit
 * buttons. When the screen is turned off, a bookmark toggle that was changed is sent as the
 * music's like state.
 */
using UnityEngine;
using System;
using PriveRen;

public class UIResultReplay : MonoBehaviour {

    [System.Serializable]
    public class MusicInfo
    {
        public UITexture album;
        public UILabel title;
        public UILabel difficulty;
        public UIToggle toggleBookmark;
    }

    [System.Serializable]
    public class UserInfo
    {
        public UIUserPhoto photo;
        public UILabel name;
        public UILabel userLevel;
        public UISprite nation;
        public UILabel gradeName;
        public UISprite grade;
        public UISprite gradeLevel;
    }

    [System.Serializable]
    public class ScoreInfo
    {
        public UIFloatEffect accuracy;
        public UIIntEffect great;
        public UIIntEffect cool;
        public UIIntEffect good;
        public UIIntEffect bad;
        public UIIntEffect miss;
        public UIIntEffect maxCombo;
        public UIIntEffect score;
    }

    [System.Serializable]
    public class ResultRank
    {
        public GameObject gameObject;
        public UISprite rank;
        public PriveRen.Tween.UITween tween;
    }

    public MusicInfo musicInfo;
    public UserInfo userInfo;
    public ScoreInfo scoreInfo;
    public ResultRank resultRank;
    public UILabel playDate;
    public GameObject allComboObject;
    public GameObject perfectObject;

    /// <summary>
    /// Stays at its previous value when no current music and note are present. OnDisable then
    /// compares the bookmark against that id.
    /// </summary>
    private int m_musicid;
    /// <summary>
    /// Set only by OnScoreComplete. Until then both buttons ignore taps.
    /// </summary>
    private bool m_effectComplete;
    private AudioSource m_audio;

    void Awake()
    {
        m_audio = GetComponent<AudioSource>();

        resultRank.gameObject.SetActive(false);
    }

    /// <summary>
    /// A request goes out only when the toggle differs from the stored like state, so closing
    /// without touching the bookmark sends nothing.
    /// </summary>
    void OnDisable()
    {
        if( Me.IsLikeMusic(m_musicid) != (musicInfo.toggleBookmark.value) )
        {
            Me.SetLikeMusic(m_musicid, musicInfo.toggleBookmark.value, null);
        }
    }

    public void Open(PlayScore score)
    {
        gameObject.SetActive(true);

        // The music section is filled only when both music and note exist. Otherwise the labels
        // and texture keep whatever they last showed.
        if( PlayInfo.curMusic.music != null && PlayInfo.curMusic.note != null )
        {
            m_musicid = PlayInfo.curMusic.musicid;
            musicInfo.album.mainTexture = PlayInfo.curMusic.music.texture;
            musicInfo.title.text = PlayInfo.curMusic.music.titleOnly;
            musicInfo.difficulty.text = string.Format("{0} Lv.{1}", PlayInfo.curMusic.note.ToString(), PlayInfo.curMusic.note.level);
            musicInfo.toggleBookmark.value = (PlayInfo.curMusic.music.isLike);
        }

        // Everything about the player comes from the replay's player. The level is worked out from
        // that player's single points through the level table, not taken from a stored level.
        BattleGrade grade = new BattleGrade(PlayInfo.playUser.battlePoint);
        userInfo.photo.SetImage(PlayInfo.playUser.image, PlayInfo.playUser.name);
        userInfo.name.text = PlayInfo.playUser.name;
        userInfo.userLevel.text = GameApp.levelTable.GetLevel(PlayInfo.playUser.singlePoint).ToString();
        userInfo.nation.spriteName = PlayInfo.playUser.nation;
        // Resizes the flag widget to the native size of the sprite just assigned.
        userInfo.nation.MakePixelPerfect();
        userInfo.gradeName.text = grade.ToString();
        userInfo.grade.spriteName = grade.ToGradeSprite();
        userInfo.gradeLevel.spriteName = grade.ToLevelSprite();

        scoreInfo.accuracy.value = PlayInfo.replayData.accuracy;
        scoreInfo.great.value = PlayInfo.replayData.great;
        scoreInfo.cool.value = PlayInfo.replayData.cool;
        scoreInfo.good.value = PlayInfo.replayData.good;
        scoreInfo.bad.value = PlayInfo.replayData.bad;
        scoreInfo.miss.value = PlayInfo.replayData.miss;
        scoreInfo.maxCombo.value = PlayInfo.replayData.maxcombo;
        // Only the score counter gets a completion callback, so the end of its count, not the
        // other counters, triggers OnScoreComplete.
        scoreInfo.score.SetValue(PlayInfo.replayData.score, null, OnScoreComplete);

        if( m_audio != null )
        {
            m_audio.Play();
        }

        // The rank is worked out again from the replay's accuracy. The rank stays hidden until
        // OnScoreComplete turns it on.
        resultRank.rank.spriteName = NoteSettings.GetRank(PlayInfo.replayData.accuracy).ToSprite();

        // Shows the date stored with the replay, not today's date.
        playDate.text = PlayInfo.replayData.playDate.ToShortDateString();

        allComboObject.SetActive(false);
        perfectObject.SetActive(false);

        // Badges appear only for successful plays, and perfect wins over all-combo. An accuracy
        // that gives rank P shows only the perfect badge even with zero misses. Any other rank
        // with zero misses shows all-combo.
        if(  PlayInfo.replayData.success == true )
        {
            if( NoteSettings.GetRank(PlayInfo.replayData.accuracy) == MusicRank.RANK_P )
            {
                perfectObject.SetActive(true);
            }
            else if( PlayInfo.replayData.miss == 0 )
            {
                allComboObject.SetActive(true);
            }
        }

    }

    public void OnButtonReplay()
    {
        if(!m_effectComplete)
        {
            return;
        }

        if( UIPlaySceneManager.instance != null )
        {
            UIPlaySceneManager.instance.OnButtonReplay();
        }
    }

    public void OnButtonExit()
    {
        if(!m_effectComplete)
        {
            return;
        }

        if( UIPlaySceneManager.instance != null )
        {
            UIPlaySceneManager.instance.OnButtonExit();
        }
    }

    /// <summary>
    /// Last step of the reveal. It stops the audio started in Open, shows the rank with its tween,
    /// and opens the buttons.
    /// </summary>
    void OnScoreComplete()
    {
        m_effectComplete = true;

        if( m_audio != null )
        {
            m_audio.Stop();
        }

        resultRank.gameObject.SetActive(true);
        resultRank.tween.Play();
    }
}
