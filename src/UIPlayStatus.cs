/*
 * Builds and drives the in-play HUD according to the game mode held in PriveRen.PlayInfo.
 * CreateObject instantiates the mode-specific panels through PrefabObject slots, Init resets
 * per-round state such as popups and the speed lock, and the other methods react to pause and
 * resume requests and to note manager and score events subscribed while the component is enabled.
 * SetSpeedLock keeps a list of lock holders so playSpeed stays locked until every holder releases
 * it, and GetUserBuff reaches into whichever user panel was created to return its buff.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPlayStatus : MonoBehaviour
{
    /// <summary>
    /// Inspector slot pairing a prefab with the parent it is instantiated under, holding at most
    /// one live instance at a time.
    /// </summary>
    [System.Serializable]
    public class PrefabObject
    {
        public GameObject anchor;
        public GameObject prefab;

        GameObject m_gameObject;

        public GameObject gameObject
        {
            get
            {
                return m_gameObject;
            }
        }

        public GameObject Create()
        {
            // Repeated Create calls return the existing instance rather than adding a second
            // child.
            if (m_gameObject == null)
            {
                m_gameObject = NGUITools.AddChild(anchor, prefab);
            }

            return m_gameObject;
        }

        public T Create<T>() where T : Component
        {
            if (m_gameObject == null)
            {
                m_gameObject = NGUITools.AddChild(anchor, prefab);
            }

            // Returns null when the instance has no component of type T; the instance is still
            // created and kept.
            return m_gameObject.GetComponent<T>();
        }

        public void Destroy()
        {
            if (m_gameObject != null)
            {
                // Hidden immediately and destroyed after a 0.1 second delay; clearing the field
                // lets the next Create build a fresh instance.
                m_gameObject.SetActive(false);
                UnityEngine.Object.Destroy(m_gameObject, 0.1f);
                m_gameObject = null;
            }
        }
    }

    public PrefabObject singleUser;
    public PrefabObject battleUser;
    public PrefabObject aiUser;

    public PrefabObject rankerInfo;
    public PrefabObject missionInfo;
    public PrefabObject contestInfo;
    public PrefabObject replayInfo;
    
    public PrefabObject previewInfo;
    
    public PrefabObject stoneInfo;

    public PrefabObject skillTestPrefab;

    public UIPlayMusic music;
    public UIPlayPause pause;
    public UIPlayResume resume;

    public UIPlayFailed failed;

    public GameObject optionButton;
    public GameObject autoButton;
    public GameObject playToolPrefab;

    public GameObject allComboEffect;
    public GameObject perfectEffect;

    public UIPlaySpeed playSpeed;
    
    List<string> m_speedLock;

    public void CreateObject()
    {
        // Each mode creates its own user panel; SINGLE also adds the ranker panel only when
        // replayRanker has entries and the preview panel only in preview play.
        switch (PriveRen.PlayInfo.gameMode)
        {
            case PriveRen.GameMode.SINGLE:
                singleUser.Create();
                if (PriveRen.PlayInfo.replayRanker != null && PriveRen.PlayInfo.replayRanker.Count > 0)
                {
                    rankerInfo.Create();
                }
                if (PriveRen.PlayInfo.isPreview)
                {
                    previewInfo.Create();
                }
                break;

            case PriveRen.GameMode.BATTLE:
                battleUser.Create();
                break;

            case PriveRen.GameMode.AI:
                aiUser.Create();
                break;

            case PriveRen.GameMode.CAMPAIGN:
                singleUser.Create();
                break;

            case PriveRen.GameMode.MISSION:
                singleUser.Create();
                missionInfo.Create();
                break;

            case PriveRen.GameMode.REPLAY:
                singleUser.Create();
                replayInfo.Create();
                break;

            case PriveRen.GameMode.FESTIVAL:
                singleUser.Create();
                contestInfo.Create();
                break;

            case PriveRen.GameMode.TUTORIAL:
                singleUser.Create();
                break;

            case PriveRen.GameMode.TOOL:
                // Tool mode hides the auto, option and music controls and adds the play tool
                // prefab as a direct child that no PrefabObject slot tracks.
                autoButton.SetActive(false);
                optionButton.SetActive(false);
                music.gameObject.SetActive(false);
                singleUser.Create();
                NGUITools.AddChild(gameObject, playToolPrefab);
                break;
        }

        // The stone panel is added in any mode once the playing user has at least one stone;
        // stones is read without a null check, so it must be set whenever playUser is.
        if (PriveRen.PlayInfo.playUser != null
            && PriveRen.PlayInfo.playUser.stones.Count > 0)
        {
            stoneInfo.Create();
        }
    }

    void OnEnable()
    {
        // Static events are subscribed here and removed in OnDisable, so the handlers only run
        // while this HUD is enabled.
        UINoteManager.onPlay += OnPlay;
        PriveRen.PlayScore.onFailedEvent += OnFailed;
        PriveRen.PlayScore.onNoteEndEvent += OnNoteEnd;
    }

    void OnDisable()
    {
        UINoteManager.onPlay -= OnPlay;
        PriveRen.PlayScore.onFailedEvent -= OnFailed;
        PriveRen.PlayScore.onNoteEndEvent -= OnNoteEnd;

        // Popups and end-of-song effects are hidden so they do not reappear when the HUD is next
        // enabled.
        failed.gameObject.SetActive(false);
        pause.gameObject.SetActive(false);
        resume.gameObject.SetActive(false);

        allComboEffect.SetActive(false);
        perfectEffect.SetActive(false);
    }

    public void Init()
    {
        switch (PriveRen.PlayInfo.gameMode)
        {
            case PriveRen.GameMode.SINGLE:
                break;

            case PriveRen.GameMode.BATTLE:
                break;

            case PriveRen.GameMode.AI:
                break;

            case PriveRen.GameMode.CAMPAIGN:
                break;

            case PriveRen.GameMode.MISSION:
                break;

            case PriveRen.GameMode.REPLAY:
                // Only replay mode drops its ranker panel here; the other cases do nothing.
                rankerInfo.Destroy();
                break;

            case PriveRen.GameMode.FESTIVAL:
                break;

            case PriveRen.GameMode.TUTORIAL:
                break;

            case PriveRen.GameMode.TOOL:
                break;
        }

        failed.gameObject.SetActive(false);
        pause.gameObject.SetActive(false);
        resume.gameObject.SetActive(false);

        // Clears all lock holders together with the lock flag, so a new round starts unlocked.
        playSpeed.isLockSpeed = false;
        if (m_speedLock != null)
        {
            m_speedLock.Clear();
        }
    }

    void OnPlay()
    {
        // In tool mode the perfect and full-combo effects are hidden at each play start, so
        // results of a previous run do not stay on screen.
        if (PriveRen.PlayInfo.gameMode == PriveRen.GameMode.TOOL)
        {
            perfectEffect.SetActive(false);
            allComboEffect.SetActive(false);
        }
    }

    public void Pause()
    {
        // The resume popup is closed before the pause popup opens, so the two are not shown
        // together.
        resume.Close();
        pause.Open();

        if (PriveRen.PlayInfo.gameMode == PriveRen.GameMode.TOOL)
        {
            perfectEffect.SetActive(false);
            allComboEffect.SetActive(false);
        }
    }

    public void Resume(System.Action callback)
    {
        resume.Open(callback);
    }

    /// <summary>
    /// Example: locking "a" twice adds two entries, so one unlock leaves "a" once and the speed
    /// stays locked; a second unlock empties the list and releases it. An unlock when no holders
    /// remain also releases it.
    /// </summary>
    public void SetSpeedLock(string name, bool bLock)
    {
        if (m_speedLock == null)
        {
            m_speedLock = new List<string>();
        }

        if (bLock)
        {
            m_speedLock.Add(name);
            if (playSpeed.isLockSpeed == false)
            {
                playSpeed.isLockSpeed = true;
            }
        }
        else
        {
            m_speedLock.Remove(name);
            if (m_speedLock.Count == 0)
            {
                playSpeed.isLockSpeed = false;
            }
        }
    }

    public UIPlayUserBuff GetUserBuff()
    {
        // Only the first created user panel in the order single, battle, AI is checked; if it
        // lacks the expected component the result is null without trying the others. Battle and AI
        // modes return the first player's buff.
        if (singleUser.gameObject != null)
        {
            UIPlaySingleUser playSingleUser = singleUser.gameObject.GetComponent<UIPlaySingleUser>();
            if (playSingleUser != null)
            {
                return playSingleUser.userBuff;
            }
        }
        else if (battleUser.gameObject != null)
        {
            UIPlayBattleUser playBattleUser = battleUser.gameObject.GetComponent<UIPlayBattleUser>();
            if (playBattleUser != null)
            {
                return playBattleUser.user1P.userBuff;
            }
        }
        else if (aiUser.gameObject != null)
        {
            UIPlayAIUser playAiUser = aiUser.gameObject.GetComponent<UIPlayAIUser>();
            if (playAiUser != null)
            {
                return playAiUser.user1P.userBuff;
            }
        }

        return null;
    }

    void OnFailed(PriveRen.PlayScore playScore)
    {
        failed.Open();
    }

    void OnNoteEnd()
    {
        // Reacts only to the end of the last music step; a perfect rank shows the perfect effect,
        // otherwise a successful run with zero misses shows the full-combo effect, never both.
        if (PriveRen.PlayInfo.curMusicStep == PriveRen.PlayInfo.lastMusicStep)
        {
            PriveRen.PlayScore playScore = UIPlaySceneManager.instance.noteManager.playScore;

            if (playScore.success)
            {
                if (playScore.Rank == PriveRen.MusicRank.RANK_P)
                {
                    perfectEffect.SetActive(true);
                }
                else if (playScore.nMiss == 0)
                {
                    allComboEffect.SetActive(true);
                }
            }
        }
    }
}
