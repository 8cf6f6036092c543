/*
 * Drives a mission NPC that cycles through three states each frame: charging a skill stone,
 * waiting before picking the next one, and fainting when the player uses a stone on it. Play picks
 * the first stone and starts charging, and Update moves between the states until Stop clears
 * m_playing. When a charge fills, the stone goes to the player's PlayScore and an effect tween
 * plays. The NPC then waits for the stone's duration and picks another stone. OnUseStone, fed by
 * PlayScore's static event while the component is enabled, pauses the charge by making the NPC
 * faint.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen;

/// <summary>
/// 미션 플레이 NPC 컨트롤 클래스
/// </summary>
public class UIPlayMissionNpc : MonoBehaviour
{
    /// <summary>
    /// Holds the NPC's on-screen objects and timers. isFainting takes priority over isActive in
    /// Update, so a faint pauses the charge without clearing it.
    /// </summary>
    [Serializable]
    public class NpcSkill
    {
        public GameObject skillObject;
        public SpriteFilled skillProgress;
        public SpriteRenderer skillIcon;

        public GameObject faintObject;
        public SpriteFilled waitProgress;

        /// <summary>
        /// 다음 스킬 설정 시간
        /// </summary>
        public float waitTime { get; set; }
        /// <summary>
        /// NPC 기절까지 남은 시간
        /// </summary>
        public float faintTime { get; set; }
        /// <summary>
        /// 스킬 사용 가능 시간
        /// </summary>
        public float coolTime { get; set; }
        /// <summary>
        /// NPC 기절 전체 시간
        /// </summary>
        public float waitMaxTime { get; private set; }
        /// <summary>
        /// 스킬 사용 가능 전체 시간
        /// </summary>
        public float coolMaxTime { get; private set; }
        /// <summary>
        /// NPC 기절 여부
        /// </summary>
        public bool isFainting { get; private set; }
        /// <summary>
        /// NPC 스킬 사용 가능 상태 여부
        /// </summary>
        public bool isActive { get; private set; }
        /// <summary>
        /// 초기화
        /// </summary>
        public void Reset()
        {
            skillObject.SetActive(false);
            faintObject.SetActive(false);
            faintTime = 0f;
            coolTime = 0f;
            waitTime = 0f;
            isFainting = false;
            isActive = false;
        }
        /// <summary>
        /// NPC 기절 설정
        /// </summary>
        public void SetFainting(float duration)
        {
            // A faint that arrives while the NPC is already fainting skips the object toggles but
            // still restarts the timer and progress bar at the new duration.
            if(!isFainting)
            {
                skillObject.SetActive(false);
                faintObject.SetActive(true);
                isFainting = true;
            }
            faintTime = duration;
            waitProgress.fillAmount = 1f;
            waitMaxTime = duration;
        }
        /// <summary>
        /// 대기시간 표시 설정
        /// </summary>
        public void HideWaitTime()
        {
            if(isFainting)
            {
                isFainting = false;
                faintObject.SetActive(false);
                // Restores the skill icon only if a stone was still charging when the faint began.
                // coolTime was left untouched, so the charge resumes where it stopped.
                skillObject.SetActive(isActive);
            }
        }
        /// <summary>
        /// NPC 스킬 설정
        /// </summary>
        /// <param name="stone">스킬 석</param>
        /// <param name="duration">스킬 충전 시간</param>
        public void SetStone(Stone stone, float duration)
        {
            // Only the icon and timers are set here; the faint overlay is not touched, so this is
            // expected to run while not fainting.
            if(!skillObject.activeSelf)
            {
                skillObject.SetActive(true);
            }

            skillIcon.sprite = UIPlaySceneManager.instance.stoneSprites.GetPrimary(stone.attribute);
            coolTime = 0f;
            coolMaxTime = duration;
            skillProgress.fillAmount = 0f;
            isActive = true;
        }
    }

    #region 멤버들..
    public NpcSkill npcSkill;
    public SpriteRenderer skillEffect;

    /// <summary>
    /// Index into m_stones of the stone being charged, or of the last one given.
    /// </summary>
    int m_curSkill;
    /// <summary>
    /// Index of the stone chosen for the next charge, or -1 while none is chosen; it stays set
    /// across frames until the charge actually starts.
    /// </summary>
    int m_nextSkill;
    /// <summary>
    /// Seconds of track time that must remain before the chosen stone may start charging.
    /// </summary>
    float m_limitTime;

    List<Stone> m_stones;
    bool m_playing;

    PlayScore m_playScore;
    UINoteManager m_noteMgr;
    PriveRen.Tween.UITween[] m_skillTween;
    #endregion

    #region Unity 함수..
    void Awake()
    {
        // Every tween on the effect object is collected; the first one's completion is later used
        // to hide the effect.
        m_skillTween = skillEffect.GetComponents<PriveRen.Tween.UITween>();
        skillEffect.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        PlayScore.onUseStoneEvent += OnUseStone;
    }

    void OnDisable()
    {
        PlayScore.onUseStoneEvent -= OnUseStone;
    }

    void Update()
    {
        if (!m_playing)
        {
            return;
        }

        // Only one branch runs per frame, in the order faint, then charge, then wait.
        if (npcSkill.isFainting)
        {
            // NPC 기절 상태
            npcSkill.faintTime -= Time.deltaTime;
            // Bar drains from full to empty, e.g. 3 s left of a 6 s faint gives 0.5.
            npcSkill.waitProgress.fillAmount = npcSkill.faintTime / npcSkill.waitMaxTime;
            if(npcSkill.faintTime <= 0f)
            {
                npcSkill.HideWaitTime();
            }
        }
        else if(npcSkill.isActive)
        {
            // 스킬 사용 가능 상태
            npcSkill.coolTime += Time.deltaTime;
            npcSkill.skillProgress.fillAmount = npcSkill.coolTime / npcSkill.coolMaxTime;
            {
                // Charge complete, e.g. a 10 s skillCollTime fills after 10 s of unfainted frames.
                if (npcSkill.coolTime >= npcSkill.coolMaxTime)
                {
                    m_playScore.ReceiveStone(m_stones[m_curSkill]);
                    skillEffect.sprite = UIPlaySceneManager.instance.stoneSprites.GetPrimary(m_stones[m_curSkill].attribute);
                    skillEffect.gameObject.SetActive(true);
                    if (m_skillTween != null)
                    {
                        for (int i = 0; i < m_skillTween.Length; i++)
                        {
                            if (i == 0)
                            {
                                // Only the first tween hides the effect on completion; any others
                                // just play alongside it.
                                m_skillTween[i].Play(() =>
                                {
                                    skillEffect.gameObject.SetActive(false);
                                });
                            }
                            else
                            {
                                m_skillTween[i].Play();
                            }
                        }
                    }
                    // Reset clears isActive, so the next frames fall into the waiting branch.
                    // waitTime is set after Reset because Reset zeroes it.
                    npcSkill.Reset();
                    npcSkill.waitTime = m_stones[m_curSkill].duration;
                }
            }
        }
        else
        {
            // 스킬 설정 대기 상태
            if (npcSkill.waitTime > 0f)
            {
                npcSkill.waitTime -= Time.deltaTime;
            }
            else
            {
                // The choice is made once per wait and cached in m_nextSkill, so the random pick
                // is not redrawn every frame.
                if (m_nextSkill < 0)
                {
                    // With three or more stones a random index is redrawn until it differs from
                    // the current one; m_playing is true here, so the loop always retries on a
                    // repeat.
                    if (m_stones.Count > 2)
                    {
                        int next;
                        do
                        {
                            next = UnityEngine.Random.Range(0, m_stones.Count);
                        } while (m_playing && next == m_curSkill);
                        m_nextSkill = next;
                    }
                    else if (m_stones.Count > 1)
                    {
                        // With exactly two stones the NPC alternates between them, e.g. 0 then 1
                        // then 0.
                        m_nextSkill = (m_curSkill == 0) ? 1 : 0;
                    }
                    else
                    {
                        m_nextSkill = 0;
                    }
                    // Time the next stone needs: its wait duration plus a full charge plus 2 s.
                    // For example 5 + 10 + 2 = 17 s.
                    m_limitTime = m_stones[m_nextSkill].duration + PlayInfo.mission.skillCollTime + 2;
                }
                // A charge starts only if more than m_limitTime of the track remains. With a 17 s
                // limit and 15 s left, the NPC stays idle for the rest of the song.
                if (m_playing && PlayInfo.curMusic.noteTrack.playTime - m_noteMgr.currentTime > m_limitTime)
                {
                    m_curSkill = m_nextSkill;
                    m_nextSkill = -1;
                    m_limitTime = 0f;
                    npcSkill.SetStone(m_stones[m_curSkill], PlayInfo.mission.skillCollTime);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// 재생 시작
    /// </summary>
    public void Play(Mission mission)
    {
        m_noteMgr = UIPlaySceneManager.instance.noteManager;
        m_playScore = m_noteMgr.playScore;
        // The list needs at least one stone, because index m_curSkill is read at once.
        // Random.Range with integer bounds never returns the upper bound.
        m_stones = mission.GetNpcStones();
        m_curSkill = UnityEngine.Random.Range(0, m_stones.Count);
        m_nextSkill = -1;
        m_limitTime = 0f;

        m_playing = true;

        // The first stone starts charging right away, with no initial wait.
        npcSkill.SetStone(m_stones[m_curSkill], PlayInfo.mission.skillCollTime);
    }
    /// <summary>
    /// 재생 중지
    /// </summary>
    public void Stop()
    {
        // Stops all timers; the NPC keeps whatever state and objects it last showed.
        m_playing = false;
    }
    /// <summary>
    /// 스킬 초기화
    /// </summary>
    public void ResetSkill()
    {
        npcSkill.Reset();
    }

    /// <summary>
    /// PlayScore.UseStone 이벤트 처리
    /// </summary>
    void OnUseStone(int slot_id, Stone stone)
    {
        // Only stones whose attribute reports IsSelf() as false stun the NPC. The faint length is
        // the stone's duration clamped to 5–10 s, so 3 gives 5 and 12 gives 10.
        if(!stone.attribute.IsSelf())
        {
            npcSkill.SetFainting(Mathf.Clamp(stone.duration, 5f, 10f));
        }
    }
}
