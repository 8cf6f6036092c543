/*
 * Runs the campaign result screen. Open fills the music, player and grade widgets, zeroes the
 * score counters, hides the markers, and sends saveCampaign with a finish flag derived from the
 * rank. OnNetResult applies the server's level and coupons, looks for the next campaign song, and
 * starts the counter effects. When the score counter finishes, OnScoreComplete reveals the rank
 * and chains the coupon reward popup before the level-complete popup. The retry, exit and next
 * buttons ignore input until m_effectComplete is set, and m_rewardCoupon, m_levelComplete and
 * m_nextMusic carry server results to those later steps.
 */
using UnityEngine;
using PriveRen.Network;
using PriveRen;
using PriveRen.Table;

public class UIResultCampaign : MonoBehaviour
{
    /// <summary>
    /// A music and note pair for the next stage button.
    /// </summary>
    private class NextMusic
    {
        public Music music;
        public Note note;
    }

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

    private const string _StarEnable = "icon_Star01";
	private const string _StarDisable = "icon_Star03";

    public MusicInfo musicInfo;
    public UserInfo userInfo;
    public ScoreInfo scoreInfo;
	public ResultRank resultRank;
    public GameObject clearObject;
    public GameObject failedObject;
    public GameObject nextButton;
    public UILabel playDate;
	public UIResultCampaignComplete levelCompleteEffect;
	public UIResultCampaignReward couponReward;
	public GameObject allComboObject;
	public GameObject perfectObject;
	public AudioClip warningSound;

    private int m_musicid;
	/// <summary>
	/// Gates the buttons; set once the score counter finishes.
	/// </summary>
	private bool m_effectComplete;
	private int m_rewardCoupon;
	/// <summary>
	/// The campaign level just completed; 0 means there is nothing to announce.
	/// </summary>
	private int m_levelComplete;
	private NextMusic m_nextMusic;
    private AudioSource m_audio;
	
	void Awake()
	{
        // There may be no AudioSource; every use checks for null.
        m_audio = GetComponent<AudioSource>();
		resultRank.gameObject.SetActive(false);
	}
    
    void OnDisable()
    {
        // Writes the bookmark only when the toggle differs from the stored like state.
        if (PriveRen.Me.IsLikeMusic(m_musicid) != musicInfo.toggleBookmark.value)
        {
            PriveRen.Me.SetLikeMusic(m_musicid, musicInfo.toggleBookmark.value);
        }
    }

	public void Open(PlayScore score)
	{
        gameObject.SetActive(true);

        if (PriveRen.PlayInfo.curMusic.music != null && PriveRen.PlayInfo.curMusic.note != null)
        {
            m_musicid = PriveRen.PlayInfo.curMusic.musicid;
            musicInfo.album.mainTexture = PriveRen.PlayInfo.curMusic.music.texture;
            musicInfo.title.text = PriveRen.PlayInfo.curMusic.music.titleOnly;
            musicInfo.difficulty.text = string.Format("{0} Lv.{1}", PriveRen.PlayInfo.curMusic.note.ToString(), PriveRen.PlayInfo.curMusic.note.level);
            musicInfo.toggleBookmark.value = PriveRen.PlayInfo.curMusic.music.isLike;
        }
        
        // The grade comes from Me.battlePoint, while the photo, name, level and nation come from
        // playUser.
        PriveRen.BattleGrade battleGrade = new PriveRen.BattleGrade(PriveRen.Me.battlePoint);
        userInfo.photo.SetImage(PriveRen.PlayInfo.playUser.image, PriveRen.PlayInfo.playUser.name);
        userInfo.name.text = PriveRen.PlayInfo.playUser.name;
		userInfo.userLevel.text = PriveRen.GameApp.levelTable.GetLevel(PriveRen.PlayInfo.playUser.singlePoint).ToString();
        userInfo.nation.spriteName = PriveRen.PlayInfo.playUser.nation;
        userInfo.nation.MakePixelPerfect();
        userInfo.gradeName.text = battleGrade.ToString();
        userInfo.grade.spriteName = battleGrade.ToGradeSprite();
        userInfo.gradeLevel.spriteName = battleGrade.ToLevelSprite();
       
        scoreInfo.accuracy.initValue = 0;
        scoreInfo.great.initValue = 0;
        scoreInfo.cool.initValue = 0;
        scoreInfo.good.initValue = 0;
        scoreInfo.bad.initValue = 0;
        scoreInfo.miss.initValue = 0;
        scoreInfo.maxCombo.initValue = 0;
        scoreInfo.score.initValue = 0;

        // The rank sprite is set now, but its object stays hidden until OnScoreComplete.
        resultRank.rank.spriteName = score.Rank.ToSprite();
        clearObject.SetActive(false);
        failedObject.SetActive(false);
		allComboObject.SetActive(false);
		perfectObject.SetActive(false);
		couponReward.gameObject.SetActive(false);
		// Cleared so the next button stays hidden unless a successful save finds a song.
		m_nextMusic = null;
		nextButton.SetActive(false);

        playDate.text = System.DateTime.Now.ToShortDateString();
        RequestSaveCampaign(score);
	}
	
	private NextMusic FindNextMusic()
	{
		// Walks from the current level down to 1, skipping the music and note just played. It
		// returns the first entry whose music id and note level are not yet recorded in the
		// campaign, or null when there is none. For example, if every level-3 entry is recorded,
		// level 2 is searched next.
		for (int iCurrentLevel = PriveRen.Me.campaign.currentLevel; iCurrentLevel >= 1; iCurrentLevel--)
		{
			var levelMusics = PriveRen.GameApp.campaignTable.GetLevelMusics(iCurrentLevel);
			for (int i = 0; i < levelMusics.Count; ++i)
			{
				if (levelMusics[i].music.id == PriveRen.PlayInfo.curMusic.musicid && levelMusics[i].note.noteid == PriveRen.PlayInfo.curMusic.noteid)
					continue;

				if (PriveRen.Me.campaign.Contains(levelMusics[i].music.id, levelMusics[i].note.level) == false)
				{
					return new NextMusic{ music = levelMusics[i].music, note = levelMusics[i].note };
				}
			}
		}
		
		return null;
	}
	
	private void RequestSaveCampaign(PlayScore score)
	{
        NetSaveCampaign.Param param = new NetSaveCampaign.Param();
        param.playkey = PriveRen.PlayInfo.playkey;
		// Sends 1 for RANK_C or better, relying on MusicRank's ordering.
		param.result.finish = (score.Rank >= MusicRank.RANK_C) ? 1 : 0;

        GameNet.Request<NetSaveCampaign>("saveCampaign", param, (error, data) =>
        {
            if (error == 0)
            {
                PriveRen.PlayInfo.bEnterGame = false;
                OnNetResult(score, data);
            }
            else
            {
                // On failure it still continues with null data, so clear or failed is shown but no
                // level, coupon or next-song update happens.
                Debug.LogError("NetSaveCampaign error : " + error);
            	OnNetResult(score, null);
            }
        }, true);
	}
	
	private void OnNetResult(PlayScore score, NetSaveCampaign data)
	{
		if (score.Rank >= MusicRank.RANK_C)
		{
			clearObject.SetActive(true);

			if (data != null)
			{
                // The level advances only when the server level is above the current one and
                // within MaxLevel. For example, current level 4 and server level 5 give
                // m_levelComplete 4.
                if (data.level > PriveRen.Me.campaign.currentLevel && data.level <= PriveRen.GameApp.campaignTable.MaxLevel)
				{
					m_levelComplete = PriveRen.Me.campaign.currentLevel;
					PriveRen.Me.campaign.SetLevel(data.level);
				}
				else
				{
					m_levelComplete = 0;
				}
				
				// Coupons earned for this mode are after minus before. For example, 2 before and 3
				// after gives 1.
				int prevCoupon = PriveRen.Me.GetCoupons(PriveRen.PlayInfo.curMusic.mode);
				PriveRen.Me.SetCoupons(data.coupons);
				m_rewardCoupon = PriveRen.Me.GetCoupons(PriveRen.PlayInfo.curMusic.mode) - prevCoupon;
				
				// The song is recorded as cleared only when coupons were gained, and this happens
				// before FindNextMusic runs.
				if (m_rewardCoupon > 0)
				{
					PriveRen.Me.campaign.Add(PriveRen.PlayInfo.curMusic.musicid, PriveRen.PlayInfo.curMusic.note.level);
				}
				
				m_nextMusic = FindNextMusic();
				nextButton.SetActive(m_nextMusic != null);
			}
		}
		else
		{
			failedObject.SetActive(true);
			// A failed rank earns no coupon and completes no level.
			m_rewardCoupon = 0;
			m_levelComplete = 0;
		}

		// A perfect rank takes precedence; otherwise a run with no misses shows all-combo.
		if (score.success)
		{
			if (score.Rank == MusicRank.RANK_P)
			{
				perfectObject.SetActive(true);
			}
			else if (score.nMiss == 0)
			{
				allComboObject.SetActive(true);
			}
		}

        scoreInfo.accuracy.value = score.accuracy;
        scoreInfo.great.value = score.nGreat;
        scoreInfo.cool.value = score.nCool;
        scoreInfo.good.value = score.nGood;
        scoreInfo.bad.value = score.nBad;
        scoreInfo.miss.value = score.nMiss;
        scoreInfo.maxCombo.value = score.nMaxCombo;
        // Only the score counter has a completion callback, and it drives the rest of the
        // sequence.
        scoreInfo.score.SetValue(score.nScore, null, OnScoreComplete);

        // The audio plays while the counters run and stops in OnScoreComplete.
        if (m_audio != null)
        {
            m_audio.Play();
        }
	}

	private void OnScoreComplete()
	{
		m_effectComplete = true;

        if (m_audio != null)
        {
            m_audio.Stop();
        }
		
		resultRank.gameObject.SetActive(true);
        resultRank.tween.Play();

		// The coupon popup comes first and the level popup runs in its close callback. Reaching
		// MaxLevel clears m_levelComplete without a popup.
		if (m_rewardCoupon > 0)
		{
			couponReward.OpenPanel(PlayInfo.curMusic.mode, m_rewardCoupon, () =>
			{
				m_rewardCoupon = 0;
				
				if (m_levelComplete > 0)
				{
					if (m_levelComplete < PriveRen.GameApp.campaignTable.MaxLevel)
					{
						levelCompleteEffect.OpenLevel(m_levelComplete, () =>
						{
							m_levelComplete = 0;
						});
					}
					else
					{
						m_levelComplete = 0;
					}
				}
			});
		}
		else if (m_levelComplete > 0)
		{
			if (m_levelComplete < PriveRen.GameApp.campaignTable.MaxLevel)
			{
				levelCompleteEffect.OpenLevel(m_levelComplete, () =>
				{
					m_levelComplete = 0;
				});
			}
			else
			{
				m_levelComplete = 0;
			}
		}
	}

    /// <summary>
    /// Ignored until the score effect has finished.
    /// </summary>
    public void OnButtonRetry()
	{
		if (!m_effectComplete)
			return;

		if (UIPlaySceneManager.instance != null)
        {
			UIPlaySceneManager.instance.OnButtonRestart();
        }
	}

    public void OnButtonExit()
    {
		if (!m_effectComplete)
			return;

		if (UIPlaySceneManager.instance != null)
        {
			UIPlaySceneManager.instance.OnButtonExit();
        }
    }
	
	public void OnButtonNextStage()
	{
		if (!m_effectComplete)
			return;
		
		if (m_nextMusic == null)
			return;

        // The input wait is removed only on failure; on success the scene load follows.
        UIInputWait.Add("StartGame");
		
        PriveRen.Network.NetPlayCampaign.Param param = new PriveRen.Network.NetPlayCampaign.Param();
		param.level = m_nextMusic.note.level;
		param.musicid = m_nextMusic.music.id;

        PriveRen.Network.GameNet.Request<PriveRen.Network.NetPlayCampaign>("playCampaign", param, (error, data) => 
        {
            if (error == 0)
            {
        		// Reads m_nextMusic when the reply arrives, not when the request was sent.
        		PriveRen.PlayInfo.InitCampaign(data.playkey, m_nextMusic.music, m_nextMusic.note);
                UISceneManager.LoadLevel("PlayScene");
            }
            else
            {
                UIInputWait.Remove("StartGame");

                if (m_audio != null)
                {
                    m_audio.PlayOneShot(warningSound);
                }
            }
        }, true);
	}
}
