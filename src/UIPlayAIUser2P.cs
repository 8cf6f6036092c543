/*
 * Simulates the computer-controlled opponent in a two-player rhythm match: it judges each note on
 * its side, keeps its score, combo, HP and MP, fires its own stones, and takes damage from stones
 * the local player sends. The note manager's static events drive a round: onInit resets all state
 * and builds a time-sorted list of note events, onPlay starts one stone-use coroutine per equipped
 * stone, and onStop halts them. Each frame, Update takes the notes that are due and asks the AI
 * player for a judgment, while LateUpdate regenerates MP and expires received-skill timers.
 * Results go into a shared user-status object, and listeners learn of the outcome through
 * onPlayComplete or onPlayFailed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;
using PriveRen.Security;

public class UIPlayAIUser2P : MonoBehaviour
{
	public UIPlayUserPhoto userPhoto;
	public TextMesh userName;
	public UISliderEffect sliderHP;
	public UISliderEffect sliderMP;
	public UISpriteScore scoreEffect;
	public UIScoreAddEffect addEffect;
    public UIPlayUseSkill useSkillEffect;
    public UIPlayUserBuff userBuff;
    public SpriteRenderer onlineStatus;
    public UIPlayHPLabel labelHP;
    public Action onPlayFailed;
    public Action onPlayComplete;

    private UINoteManager m_noteMgr;
    /// <summary>
    /// Time-ordered queue of note events built by InitNote. Update reads the front entry through
    /// Time and Value and advances with Next.
    /// </summary>
    private TimeList<NoteData> m_noteScoreList;
    private ScoreRate m_scoreRate;
    /// <summary>
    /// Score is held as a SecurityDouble; every change casts it to double, adds to it and casts the
    /// result back.
    /// </summary>
    private SecurityDouble m_score;
    /// <summary>
    /// m_combo also counts the per-tick combo points released for long notes, while m_decideCombo
    /// counts only judged notes and feeds the ScoreRate combo bonus.
    /// </summary>
    private int m_combo;
    private int m_decideCombo;
    /// <summary>
    /// Number of judgments and the sum of their accuracy points; the result's accuracy is derived
    /// from these two.
    /// </summary>
    private int m_decideCount;
    private int m_decideTotal;
    /// <summary>
    /// Pending partial scores for long and link notes, kept in ascending time order so Update can
    /// release them from the front.
    /// </summary>
    private List<AddScoreData> m_addScoreList = new List<AddScoreData>(50);
    private bool m_playing;
    private float m_curHP;
    private float m_curMP;
    private float m_maxHP;
    private float m_maxMP;

    private int m_stoneIndex;
    /// <summary>
    /// Running received-skill coroutines, keyed by m_stoneIndex so Dispel can stop them. Each
    /// coroutine removes its own key when it finishes.
    /// </summary>
    private Dictionary<int, Coroutine> m_playSkill = new Dictionary<int, Coroutine>(5);
    /// <summary>
    /// End times, on the note manager's clock, of stones received from the opponent. The AI uses
    /// the number of entries to decide on Shield and Dispel.
    /// </summary>
    private List<float> m_receiveSkillTime = new List<float>(5);

    /// <summary>
    /// True while a received Vampire effect runs; HP lost in SetDamage is then reported to
    /// playScore as a heal.
    /// </summary>
    private bool m_bReceiveVampire;

    private PlayActiveSkill m_activeSkill;
    private NoteSettings.HealthValue m_decideHealth;

    private AIPlayer m_aiPlayer;
    /// <summary>
    /// Set when a Heal stone is equipped, so other stones can hold back MP while a heal may be
    /// needed.
    /// </summary>
    private HealStone m_healStone;
    /// <summary>
    /// Note-manager time at which this AI's last offensive stone effect ends.
    /// </summary>
    private float m_lastStoneTime;

    private PriveRen.Network.BattleNet.UserStatus m_user = new PriveRen.Network.BattleNet.UserStatus();

    /// <summary>
    /// Rounds half up, for example 1234.6 + 0.5 = 1235.1, which truncates to 1235.
    /// </summary>
    public int Score { get { return (int)((double)m_score + 0.5f); } }

    public bool isPlaying { get { return m_playing; } }

    private void Awake()
    {
        // Sorts the buff grid's children by name in descending order, since b is compared against
        // a.
        userBuff.skillGrid.onCustomSort = (Transform a, Transform b) => { 
            return String.Compare(b.name, a.name);
        };
    }

    // Use this for initialization
    void Start()
    {
        // The AI player exists only when a match user is set. Without it, Update returns early and
        // no notes are judged.
        m_score = new SecurityDouble(0d);
        onlineStatus.color = Color.green;

        if (PlayInfo.matchUser != null)
        {
            PlayInfo.matchUser.SetBattleUser(m_user);
            // The AI's skill level comes from the current song's note level.
            m_aiPlayer = new AIPlayer(PlayInfo.curMusic.note.level);
        }
    }

    void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so a disabled instance stops
        // receiving round, stone and network events.
        UINoteManager.onInit += OnInit;
        UINoteManager.onPlay += OnPlay;
        UINoteManager.onStop += OnStop;

        PlayScore.onUseStoneEvent += OnReceiveStone;

        GameNet.onConnect += OnNetConnect;
        GameNet.onDisconnect += OnNetDisconnect;
    }

    void OnDisable()
    {
        UINoteManager.onInit -= OnInit;
        UINoteManager.onPlay -= OnPlay;
        UINoteManager.onStop -= OnStop;

        PlayScore.onUseStoneEvent -= OnReceiveStone;

        GameNet.onConnect -= OnNetConnect;
        GameNet.onDisconnect -= OnNetDisconnect;
    }

    private void LateUpdate()
    {
        // m_playing becomes true only in OnPlay, after OnInit has created m_activeSkill and
        // m_noteMgr, which this method needs.
        if (!m_playing) return;

        if (m_aiPlayer != null)
        {
            m_aiPlayer.Update();
        }

        if (m_curMP < m_maxMP)
        {
            // For example, regainPerSec 10, deltaTime 0.02 and regenMPRatio 1 add 0.2 MP this
            // frame, capped at m_maxMP.
            m_curMP = Mathf.Min(m_maxMP, m_curMP + (NoteSettings.Mana.regainPerSec * Time.deltaTime * m_activeSkill.regenMPRatio));
            sliderMP.value = m_curMP / m_maxMP;
        }

        if (m_receiveSkillTime.Count > 0)
        {
            // At most one expired timer is removed per frame. The break also stops the loop from
            // indexing past the shifted list after RemoveAt.
            for(int i = 0; i < m_receiveSkillTime.Count; ++i)
            {
                if (m_receiveSkillTime[i] <= m_noteMgr.currentTime)
                {
                    m_receiveSkillTime.RemoveAt(i);
                    break;
                }
            }
        }
    }

    private void Update()
    {
        if (!m_playing) return;
        if (m_aiPlayer == null) return;

        bool bSort = false;
        if (m_noteScoreList.Count > 0)
        {
            // All events that are due are processed, so one long frame can judge several notes.
            while (m_noteScoreList.Count > 0 && m_noteMgr.currentTime >= m_noteScoreList.Time)
            {
                NoteData note = m_noteScoreList.Value;
                switch (note.type)
                {
                    case NoteType.SHORT:
                        {
                            // A short note gets the full judgment score at once, and the AI tires
                            // a little after every judgment it makes.
                            note.decision = SetDecision(m_aiPlayer.GetDecision(), true);
                            m_aiPlayer.BeTired();
                        }
                        break;
                    case NoteType.LONG:
                    case NoteType.LINK:
                        {
                            if (note.isEndTime)
                            {
                                // The end of a long note reuses the start's raw AI decision and
                                // adds only the combo score. It runs through SetDecision, so
                                // counters, HP and the capsule conversion apply here.
                                note.decision = SetDecision(note.start.decision, false);
                            }
                            else
                            {
                                // The start of a long note stores the AI decision without
                                // SetDecision. Instead, its judgment score is split over the
                                // note's combo ticks.
                                note.decision = m_aiPlayer.GetDecision();
                                m_aiPlayer.BeTired();
                                if (note.comboTimes.Count > 0)
                                {
                                    double orgScore = GetDecideScore(note.decision);
                                    // For example, GREAT worth 300 with three combo times
                                    // schedules three ticks of 100. A MISS scores 0, so nothing is
                                    // scheduled.
                                    double score = orgScore / note.comboTimes.Count;
                                    if (score > 0)
                                    {
                                        bSort = true;

                                        for (int i = 0; i < note.comboTimes.Count; ++i)
                                        {
                                            m_addScoreList.Add(new AddScoreData(note.comboTimes[i], score));
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
                m_noteScoreList.Next();
            }
        }

        if (bSort)
        {
            // The list is sorted only when new ticks were added this frame. Ascending time lets
            // the loop below stop at the first tick that is not yet due.
            m_addScoreList.Sort((AddScoreData t1, AddScoreData t2) => {
                return t1.time.CompareTo(t2.time);
            });
        }

        while (m_addScoreList.Count > 0 && m_noteMgr.currentTime >= m_addScoreList[0].time)
        {
            // Each released tick adds its score and bumps m_combo but not m_decideCombo. The popup
            // shows the truncated integer value.
            m_score = (SecurityDouble)((double)m_score + m_addScoreList[0].score);
            ++m_combo;
            int score = (int)m_addScoreList[0].score;
            if (score > 0)
            {
                addEffect.OnAddScore(score);
            }

            m_addScoreList.RemoveAt(0);
        }

        // The result keeps the highest combo reached, not the current one.
        if (m_combo > m_user.result.combo)
        {
            m_user.result.combo = m_combo;
        }

        if ((int)m_score > ScoreRate.MAX_SCORE)
        {
            m_score = (SecurityDouble)ScoreRate.MAX_SCORE;
        }

        scoreEffect.value = m_score.ToInt();

        // The round ends once every note event and every scheduled tick is consumed.
        // OnPlayComplete clears m_playing, so this runs only once.
        if (m_noteScoreList.Count == 0 && m_addScoreList.Count == 0)
        {
            OnPlayComplete();
        }
    }

    private void OnInit()
    {
        // Resets all per-round state. StopAllCoroutines below cancels coroutines left over from a
        // previous round, and m_playing stays false until OnPlay.
        m_noteMgr = UIPlaySceneManager.instance.noteManager;
        useSkillEffect.Reset();
        userBuff.Reset();

        userPhoto.SetImage(PlayInfo.matchUser.image, PlayInfo.matchUser.name);
        userName.text = PlayInfo.matchUser.name;
        m_playing = false;

        sliderHP.value = 1;
        sliderMP.value = 1;
        m_score = (SecurityDouble)0d;
        m_combo = 0;
        m_decideCombo = 0;
        m_decideCount = 0;
        m_decideTotal = 0;

        // Per-judgment and combo scores are derived from the total note count of the track.
        m_scoreRate = new ScoreRate(PlayInfo.curMusic.noteTrack.noteCount, 0);
        m_activeSkill = new PlayActiveSkill(PlayInfo.matchUser.stones);
        m_decideHealth = NoteSettings.GetDecideHealth(PlayInfo.curMusic.note);

        m_healStone = null;
        m_lastStoneTime = 0;

        m_user.isConnect = true;
        m_user.isDie = false;
        m_user.isLeave = false;
        m_user.isLoadComplete = true;
        m_user.isOnline = true;

        InitNote();

        StopAllCoroutines();

        // Only the four passive secondary attributes are shown in the buff display; other
        // secondary attributes are ignored here.
        for (int i = 0; i < PlayInfo.matchUser.stones.Count; ++i)
        {
            Stone stone = PlayInfo.matchUser.stones[i];
            if (stone.secondary != null)
            {
                Dictionary<SecondaryAttribute, Stone.SecondaryData>.Enumerator itr = stone.secondary.GetEnumerator();
                while (itr.MoveNext())
                {
                    switch (itr.Current.Key)
                    {
                        case SecondaryAttribute.PassiveBarrier:
                            userBuff.OnAddPassive(itr.Current.Key, itr.Current.Value.value);
                            break;
                        case SecondaryAttribute.PassiveCapsule:
                            userBuff.OnAddPassive(itr.Current.Key, itr.Current.Value.value);
                            break;
                        case SecondaryAttribute.PassiveMaxHP:
                            userBuff.OnAddPassive(itr.Current.Key, itr.Current.Value.value);
                            break;
                        case SecondaryAttribute.PassiveMaxMP:
                            userBuff.OnAddPassive(itr.Current.Key, itr.Current.Value.value);
                            break;
                    }
                }
            }
        }

        float baseMaxHP = GameApp.levelTable.GetHP(PlayInfo.matchUser.singlePoint);
        float baseMaxMP = GameApp.levelTable.GetMP(PlayInfo.matchUser.singlePoint);

        // The bonus ratio scales the level-table base, for example base 1000 with bonusHPRatio 0.2
        // gives a maximum of 1200. The current HP and MP start full.
        m_maxHP = baseMaxHP + m_activeSkill.bonusHPRatio * baseMaxHP;
        m_maxMP = baseMaxMP + m_activeSkill.bonusMPRatio * baseMaxMP;

        m_curHP = m_maxHP;
        m_curMP = m_maxMP;

        labelHP.SetHP(1, m_curHP, m_maxHP);

        // A fresh result object per round, filled in by SetDecision, Update and the end-of-play
        // methods.
        m_user.result = new PriveRen.PlayResult();
    }

    private void OnPlay()
    {
        // Set before the coroutines start, because UpdateUseStone loops only while m_playing is
        // true.
        m_playing = true;

        for (int i = 0; i < PlayInfo.matchUser.stones.Count; ++i)
        {
            StartCoroutine(UpdateUseStone(PlayInfo.matchUser.stones[i]));
        }
    }

    private void OnStop()
    {
        m_playing = false;

        // Stopping the coroutines skips their own cleanup, so the skill table, timers and vampire
        // flag are cleared here.
        StopAllCoroutines();

        m_playSkill.Clear();
        m_receiveSkillTime.Clear();
        m_bReceiveVampire = false;
    }

    /// <summary>
    /// Applies one judgment: a possible capsule conversion, score, counters, HP gain or loss, and
    /// AI recovery. Returns the possibly converted decision.
    /// </summary>
    private NoteDecision SetDecision(NoteDecision decide, bool bUpdateScore)
    {
        float orgHP = m_curHP;

        // A capsule turns a MISS into a GREAT and is consumed, with the remaining count,
        // capsuleCount - 1, passed to both the display and the skill state.
        if (decide == NoteDecision.MISS && m_activeSkill.capsuleCount > 0)
        {
            decide = NoteDecision.GREAT;
            userBuff.OnActivePassive(SecondaryAttribute.PassiveCapsule, m_activeSkill.capsuleCount - 1);
            m_activeSkill.AddActiveSkill(SecondaryAttribute.PassiveCapsule, m_activeSkill.capsuleCount - 1);
        }

        if (bUpdateScore)
        {
            // m_decideCombo is read before this note increments it, so the combo bonus uses the
            // streak before this note.
            m_score = (SecurityDouble)((double)m_score + m_scoreRate.DecideScore(decide, m_decideCombo));
        }
        else
        {
            m_score = (SecurityDouble)((double)m_score + m_scoreRate.ComboScore(m_decideCombo));
        }

        switch (decide)
        {
            case NoteDecision.GREAT:
                m_user.result.great++;
                ++m_combo;
                ++m_decideCombo;
                ++m_decideCount;
                m_decideTotal += NoteSettings.AccuracyScore.great;
                m_curHP += m_decideHealth.great * m_activeSkill.regenHPRatio;
                break;
            case NoteDecision.COOL:
                m_user.result.cool++;
                ++m_combo;
                ++m_decideCombo;
                ++m_decideCount;
                m_decideTotal += NoteSettings.AccuracyScore.cool;
                m_curHP += m_decideHealth.cool * m_activeSkill.regenHPRatio;
                break;
            case NoteDecision.GOOD:
                m_user.result.good++;
                ++m_decideCount;
                ++m_combo;
                ++m_decideCombo;
                m_decideTotal += NoteSettings.AccuracyScore.good;
                m_curHP += m_decideHealth.good * m_activeSkill.regenHPRatio;
                break;
            // BAD keeps the combo going but adds no accuracy points and costs HP.
            case NoteDecision.BAD:
                m_user.result.bad++;
                ++m_decideCount;
                ++m_combo;
                ++m_decideCombo;
                SetDamage(Mathf.Abs(m_decideHealth.bad));
                break;
            // MISS resets both combos and adds the 'bad' accuracy value to the total.
            case NoteDecision.MISS:
                m_user.result.miss++;
                m_combo = 0;
                m_decideCombo = 0;
                ++m_decideCount;
                m_decideTotal += NoteSettings.AccuracyScore.bad;
                SetDamage(Mathf.Abs(m_decideHealth.miss));
                break;
        }

        if (m_aiPlayer != null)
        {
            if (decide == NoteDecision.MISS)
            {
                // After a MISS or BAD the AI recovers from tiredness, more after a MISS (0.3) than
                // after a BAD (0.2).
                m_aiPlayer.Recover(0.3f);
            }
            else if (decide == NoteDecision.BAD)
            {
                m_aiPlayer.Recover(0.2f);
            }
        }

        // HP gains are capped at m_maxHP, and the UI refreshes only if HP still rose after the
        // cap. Losses update the UI inside SetDamage.
        if (m_curHP > orgHP)
        {
            m_curHP = Mathf.Min(m_maxHP, m_curHP);
            if (m_curHP > orgHP)
            {
                sliderHP.value = m_curHP / m_maxHP;
                labelHP.SetHP(m_curHP / m_maxHP, m_curHP, m_maxHP);
            }
        }

        return decide;
    }

    private void InitNote()
    {
        NoteTrack noteTrack = PlayInfo.curMusic.noteTrack;

        // The capacity of twice the note count covers a start and an end entry for each long note.
        m_noteScoreList = new TimeList<NoteData>(noteTrack.noteCount * 2);

        for (int i = 0; i < noteTrack.noteList.Count; ++i)
        {
            INote note = noteTrack.noteList[i];

            switch (note.type)
            {
                case NoteType.SHORT:
                    {
                        // Event times are shifted earlier by NoteSyncTime, relative to the note's
                        // play time.
                        m_noteScoreList.Add(note.playTime - NoteSettings.NoteSyncTime, new NoteData(note, false));
                    }
                    break;
                case NoteType.LONG:
                case NoteType.LINK:
                    {
                        NoteData startData = new NoteData(note, false);
                        m_noteScoreList.Add(note.playTime - NoteSettings.NoteSyncTime, startData);
                        // The end entry links to its start entry, so it can reuse the decision
                        // stored when the start was processed.
                        m_noteScoreList.Add(note.endTime - NoteSettings.NoteSyncTime, new NoteData(note, true) { start = startData });
                    }
                    break;
            }
        }

        // Sorting is needed because long-note end times interleave with the start times of later
        // notes.
        m_noteScoreList.Sort();
    }

    public double GetDecideScore(NoteDecision decide)
    {
        // Returns 0 when not playing or for a MISS, so no long-note ticks are scheduled in those
        // cases.
        if (!m_playing) return 0;

        switch (decide)
        {
            case NoteDecision.GREAT:
                return m_scoreRate.greatScore;
            case NoteDecision.COOL:
                return m_scoreRate.coolScore;
            case NoteDecision.GOOD:
                return m_scoreRate.goodScore;
            case NoteDecision.BAD:
                return m_scoreRate.badScore;
        }

        return 0;
    }

    public void SetDamage(float damage)
    {
        if (!m_playing) return;

        // Damage is scaled by the active damage ratio first, and a result of zero or less is
        // ignored.
        damage *= m_activeSkill.damageRatio;
        if (damage <= 0) return;

        float hp = m_curHP - damage;
        if (hp < 0) hp = 0;

        // A barrier holds HP at 10% of maximum. For example, max 1000, HP 150 and damage 100 give
        // 50, which is raised to 100, so HP cannot reach 0 while hasBarrier holds.
        if (m_activeSkill.hasBarrier && hp <= (m_maxHP * 0.1f))
        {
            hp = m_maxHP * 0.1f;
            userBuff.OnActivePassive(SecondaryAttribute.PassiveBarrier, m_activeSkill.barrierTime);
        }

        if (m_bReceiveVampire && hp < m_curHP)
        {
            // While Vampire is active, the HP actually lost after the floor and barrier is handed
            // to playScore.
            m_noteMgr.playScore.SetVampireHeal(m_curHP - hp);
        }

        m_curHP = hp;

        sliderHP.value = m_curHP / m_maxHP;
        labelHP.SetHP(m_curHP / m_maxHP, m_curHP, m_maxHP);

        // OnPlayFailed clears m_playing, so later damage calls return early.
        if (m_curHP <= 0)
        {
            OnPlayFailed();
        }
    }

    private void UseStone(Stone stone)
    {
        if (!m_playing) return;

        switch (stone.attribute)
        {
            case PrimaryAttribute.Heal:
                {
                    // primaryValue is a percentage of maximum HP, for example max 1000 and value
                    // 25 heal 250, capped at the maximum.
                    float ratio = stone.primaryValue * 0.01f;
                    m_curHP = Mathf.Min(m_maxHP, m_curHP + (m_maxHP * ratio));
                    sliderHP.value = m_curHP / m_maxHP;
                    labelHP.SetHP(m_curHP / m_maxHP, m_curHP, m_maxHP);
                }
                break;
            case PrimaryAttribute.Shiled:
                StartCoroutine(UpdateShiled(stone));
                break;
            case PrimaryAttribute.Dispel:
                {
                    if (m_aiPlayer != null)
                    {
                        m_aiPlayer.Dispel();
                    }
                    // Stopping these coroutines skips their own cleanup, so their keys, timers,
                    // the vampire flag and Disease are cleared explicitly below.
                    Dictionary<int, Coroutine>.Enumerator itr = m_playSkill.GetEnumerator();
                    while (itr.MoveNext())
                    {
                        if (itr.Current.Value != null)
                        {
                            StopCoroutine(itr.Current.Value);
                        }
                    }
                    m_playSkill.Clear();
                    m_receiveSkillTime.Clear();
                    m_bReceiveVampire = false;
                    m_activeSkill.RemoveActiveSkill(SecondaryAttribute.Disease);
                }
                break;
            case PrimaryAttribute.Meteor:
            case PrimaryAttribute.Blizzard:
            case PrimaryAttribute.Bomb:
            case PrimaryAttribute.Thunder:
            case PrimaryAttribute.Poison:
            case PrimaryAttribute.Quake:
            case PrimaryAttribute.Cloud:
            case PrimaryAttribute.Flash:
            case PrimaryAttribute.Speed:
            case PrimaryAttribute.Silence:
                {
                    // Offensive stones are forwarded to playScore, which applies them to the other
                    // side.
                    m_noteMgr.playScore.ReceiveStone(stone);
                }
                break;
            case PrimaryAttribute.Friendly:
                break;
        }

        // Every attribute, Friendly included, is registered as an active skill and shown in the
        // effect and buff displays.
        m_activeSkill.AddActiveSkill(stone.attribute, stone.primaryValue);
        useSkillEffect.ActiveStone(stone);
        userBuff.UseStone(stone);
    }

    private void OnNetConnect()
    {
        onlineStatus.color = Color.green;
    }

    private void OnNetDisconnect()
    {
        onlineStatus.color = Color.red;
    }

    /// <summary>
    /// Handles a stone from the opponent. Secondary effects are applied first, then the primary
    /// attribute, then the timer, buff display and AI notice.
    /// </summary>
    private void OnReceiveStone(int slot_id, Stone stone)
    {
        if (stone.secondary != null)
        {
            Dictionary<SecondaryAttribute, Stone.SecondaryData>.Enumerator itr = stone.secondary.GetEnumerator();
            while (itr.MoveNext())
            {
                switch (itr.Current.Key)
                {
                    case SecondaryAttribute.Vampire:
                        {
                            // m_stoneIndex only ever increments, so each running effect gets a
                            // distinct key in m_playSkill.
                            m_playSkill.Add(m_stoneIndex, StartCoroutine(UpdateVampire(stone, m_stoneIndex, itr.Current.Value.value)));
                            m_stoneIndex++;
                        }
                        break;
                    case SecondaryAttribute.Disease:
                        {
                            m_playSkill.Add(m_stoneIndex, StartCoroutine(UpdateDisease(stone, m_stoneIndex, itr.Current.Value.value)));
                            m_stoneIndex++;
                        }
                        break;
                    case SecondaryAttribute.ManaBurn:
                        {
                            float ratio = itr.Current.Value.value * 0.01f;
                            // Mana burn removes a share of maximum MP at once, for example max
                            // 200, value 10 and damageRatio 1 remove 20, clamped to the range 0 to
                            // max.
                            m_curMP = Mathf.Clamp(m_curMP - (m_maxMP * ratio) * m_activeSkill.damageRatio, 0, m_maxMP);
                        }
                        break;
                }
            }
        }

        switch (stone.attribute)
        {
            case PrimaryAttribute.Heal:
            case PrimaryAttribute.Shiled:
            case PrimaryAttribute.Dispel:
                // Defensive stones return here, after any secondary effects have started, with no
                // timer, buff display or AI notice.
                return;
            case PrimaryAttribute.Meteor:
                {
                    m_playSkill.Add(m_stoneIndex, StartCoroutine(UpdateMeteor(stone, m_stoneIndex)));
                    m_stoneIndex++;
                }
                break;
            case PrimaryAttribute.Blizzard:
                {
                    m_playSkill.Add(m_stoneIndex, StartCoroutine(UpdateBlizzard(stone, m_stoneIndex)));
                    m_stoneIndex++;
                }
                break;
            case PrimaryAttribute.Bomb:
                {
                    m_playSkill.Add(m_stoneIndex, StartCoroutine(UpdateBomb(stone, m_stoneIndex)));
                    m_stoneIndex++;
                }
                break;
            case PrimaryAttribute.Thunder:
                {
                    m_playSkill.Add(m_stoneIndex, StartCoroutine(UpdateThunder(stone, m_stoneIndex)));
                    m_stoneIndex++;
                }
                break;
            case PrimaryAttribute.Poison:
                {
                    m_playSkill.Add(m_stoneIndex, StartCoroutine(UpdatePoison(stone, m_stoneIndex)));
                    m_stoneIndex++;
                }
                break;
            case PrimaryAttribute.Quake:
			case PrimaryAttribute.Cloud:
			case PrimaryAttribute.Flash:
			case PrimaryAttribute.Speed:
			case PrimaryAttribute.Silence:
                break;
            case PrimaryAttribute.Friendly:
                break;
        }

        // Every stone that reaches this point adds a timer, including those whose primary
        // attribute has no coroutine.
        m_receiveSkillTime.Add(m_noteMgr.currentTime + stone.duration);

        userBuff.ReceiveStone(stone);

        if (m_aiPlayer != null)
        {
            m_aiPlayer.OnReceiveStone(stone);
        }
    }

    private void OnPlayComplete()
    {
        m_playing = false;
        
        m_user.isConnect = true;
        m_user.isDie = false;
        m_user.isLeave = false;
        m_user.result.finish = true;
        m_user.result.score = (int)m_score;
        // Integer division truncates before scaling, for example total 250 over 3 judgments gives
        // 2500 / 3 = 833, then 0.1 × 833 = 83.3.
        m_user.result.accuracy = m_decideCount > 0 ? 0.1f * (10 * m_decideTotal / m_decideCount) : 0;

        if (onPlayComplete != null)
        {
            onPlayComplete();
        }
    }

    private void OnPlayFailed()
    {
        m_playing = false;
       
        m_user.isConnect = true;
        // Same as OnPlayComplete, except that the user is marked dead.
        m_user.isDie = true;
        m_user.isLeave = false;
        m_user.result.finish = true;
        m_user.result.score = (int)m_score;
        m_user.result.accuracy = m_decideCount > 0 ? 0.1f * (10 * m_decideTotal / m_decideCount) : 0;

        if (onPlayFailed != null)
        {
            onPlayFailed();
        }
    }

    /// <summary>
    /// Public snapshot of the result that stops play. It does not set finish or invoke either
    /// callback.
    /// </summary>
    public void UpdateResult()
    {
        m_playing = false;
        m_user.isDie = m_curHP <= 0;
        m_user.result.score = (int)m_score;
        m_user.result.accuracy = m_decideCount > 0 ? 0.1f * (10 * m_decideTotal / m_decideCount) : 0;
    }

    /// <summary>
    /// Runs the AI's decision loop for one equipped stone: it polls once a second and pays MP when
    /// it fires. After a stone is used, the coroutine waits out the stone's cooldown.
    /// </summary>
    private System.Collections.IEnumerator UpdateUseStone(Stone stone)
    {
        WaitForSeconds waitOneSec = new WaitForSeconds(1);
        if (stone.attribute == PrimaryAttribute.Heal)
        {
            m_healStone = new HealStone();
            m_healStone.bActive = false;
            m_healStone.stone = stone;
        }

        // A random start delay of 1 to 4 seconds staggers the stones so they don't all fire
        // together.
        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 4f));

        while (m_playing)
        {
            if (m_curMP >= stone.manaCost)
            {
                float hpRate = m_curHP / m_maxHP;
                bool bActive = false;
                // The chance to heal rises as HP falls: always below 30%, 90% below 50%, 70% below
                // 70%, 40% below 90%, and never otherwise.
                if (stone.attribute == PrimaryAttribute.Heal)
                {
                    if (hpRate < 0.3f)
                    {
                        bActive = true;
                    }
                    else if (hpRate < 0.5f)
                    {
                        bActive = UnityEngine.Random.Range(0f, 1f) < 0.9f;
                    }
                    else if (hpRate < 0.7f)
                    {
                        bActive = UnityEngine.Random.Range(0f, 1f) < 0.7f;
                    }
                    else if (hpRate < 0.9f)
                    {
                        bActive = UnityEngine.Random.Range(0f, 1f) < 0.4f;
                    }

                    if (bActive)
                    {
                        m_curMP -= stone.manaCost;
                        m_healStone.bActive = true;
                        UseStone(stone);
                        yield return new WaitForSeconds(stone.coolDown);
                        m_healStone.bActive = false;
                    }
                }
                else
                {
                    // Other stones hold back while an idle heal is affordable and HP is at 40% or
                    // less, leaving MP for the heal.
                    if (m_healStone != null && !m_healStone.bActive && 
                        m_healStone.stone.manaCost < m_curMP && hpRate <= 0.4f)
                    {
                        //skip, heal stone wait
                    }
                    else
                    {
                        switch (stone.attribute)
                        {
                            case PrimaryAttribute.Shiled:
                                {
                                    // Shield is more likely the more received skills are active:
                                    // 90% with two or more, 60% with one, 30% with none.
                                    if (m_receiveSkillTime.Count > 1)
                                    {
                                        bActive = UnityEngine.Random.Range(0f, 1f) < 0.9f;
                                    }
                                    else if (m_receiveSkillTime.Count > 0)
                                    {
                                        bActive = UnityEngine.Random.Range(0f, 1f) < 0.6f;
                                    }
                                    else
                                    {
                                        bActive = UnityEngine.Random.Range(0f, 1f) < 0.3f;
                                    }
                                }
                                break;
                            case PrimaryAttribute.Dispel:
                                {
                                    // Dispel always fires with two or more received skills, 70% of
                                    // the time with one, and never with none.
                                    if (m_receiveSkillTime.Count > 1)
                                    {
                                        bActive = true;
                                    }
                                    else if (m_receiveSkillTime.Count > 0)
                                    {
                                        bActive = UnityEngine.Random.Range(0f, 1f) < 0.7f;
                                    }
                                }
                                break;
                            default:
                                {
                                    // An offensive stone fires only 2% of the time per poll while
                                    // this AI's previous offensive effect is still running, and
                                    // 20% otherwise.
                                    if (m_lastStoneTime > m_noteMgr.currentTime)
                                    {
                                        if (UnityEngine.Random.Range(0f, 1f) < 0.02f)
                                        {
                                            bActive = true;
                                        }
                                    }
                                    else if (UnityEngine.Random.Range(0f, 1f) < 0.2f)
                                    {
                                        bActive = true;
                                    }
                                }
                                break;
                        }

                        if (bActive)
                        {
                            m_curMP -= stone.manaCost;
                            m_lastStoneTime = m_noteMgr.currentTime + stone.duration;
                            UseStone(stone);
                            yield return new WaitForSeconds(stone.coolDown);
                        }
                    }
                }
            }

            yield return waitOneSec;
        }
    }

    private System.Collections.IEnumerator UpdateShiled(Stone stone)
    {
        // The shield stays registered as an active skill for the stone's duration.
        m_activeSkill.AddActiveSkill(PrimaryAttribute.Shiled, stone.primaryValue);
        yield return new WaitForSeconds(stone.duration);
        m_activeSkill.RemoveActiveSkill(PrimaryAttribute.Shiled);
    }

    private System.Collections.IEnumerator UpdateMeteor(Stone stone, int key)
    {
        // Three equal hits, for example damage 300 gives 100 per hit: the first after 4 to 4.5
        // seconds, then two gaps of 0.5 to 1 second.
        float damageAmount = stone.damage / 3f;
        yield return new WaitForSeconds(UnityEngine.Random.Range(4.0f, 4.5f));

        //1차
        SetDamage(damageAmount);

        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));

        //2차
        SetDamage(damageAmount);

        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));

        //3차
        SetDamage(damageAmount);

        m_playSkill.Remove(key);
    }

    private System.Collections.IEnumerator UpdateBlizzard(Stone stone, int key)
    {
        yield return null;

        // Six hit times are drawn in the range duration-5 to duration-1, sorted, and turned into
        // gaps. The first entry stays an absolute offset and is waited after the initial wait of
        // start seconds.
        float start = stone.duration - 5f;
        float end = stone.duration - 1f;

        List<float> waitTime = new List<float>(6);
        for (int i = 0; i < 6; ++i)
        {
            waitTime.Add(UnityEngine.Random.Range(start, end));
        }

        waitTime.Sort();
        // For example, duration 10 gives start 5, and times 5.5, 6, 7, 7.2, 8, 8.8 become waits of
        // 5.5, 0.5, 1, 0.2, 0.8, 0.8, each dealing one sixth of the damage.
        float damageAmount = stone.damage / waitTime.Count;
        for (int i = waitTime.Count - 1; i >= 1; --i)
        {
            waitTime[i] -= waitTime[i - 1];
        }

        if (m_aiPlayer != null)
        {
            // The AI tires a little when it is hit by Blizzard or Thunder.
            m_aiPlayer.BeTired(0.1f);
        }

        yield return new WaitForSeconds(start);

        for (int i = 0; i < waitTime.Count; ++i)
        {
            yield return new WaitForSeconds(waitTime[i]);
            SetDamage(damageAmount);
        }

        m_playSkill.Remove(key);
    }

    private System.Collections.IEnumerator UpdateBomb(Stone stone, int key)
    {
        float t = 0;
        float bombTickTime = 2.0f;
        // Ticks every 2 seconds for the duration. Random.Range(0, 50) returns an integer from 0 to
        // 49, so each tick explodes with a 1-in-50 chance.
        while (t < stone.duration)
        {
            yield return new WaitForSeconds(bombTickTime);
            t += bombTickTime;

            if (UnityEngine.Random.Range(0, 50) == 0)
            {
                // A capsule absorbs the explosion instead of the full stone damage.
                if (m_activeSkill.capsuleCount > 0)
                {
                    userBuff.OnActivePassive(SecondaryAttribute.PassiveCapsule, m_activeSkill.capsuleCount - 1);
                    m_activeSkill.AddActiveSkill(SecondaryAttribute.PassiveCapsule, m_activeSkill.capsuleCount - 1);
                }
                else
                {
                    SetDamage(stone.damage);
                }
            }
        }

        m_playSkill.Remove(key);
    }

    private System.Collections.IEnumerator UpdateThunder(Stone stone, int key)
    {
        yield return null;

        List<float> waitTime = new List<float>(20);
        float t = 0;
        // Hit offsets start at 0 and advance by 0.2 to 1.5 seconds while below duration-1. Three
        // more hits are added at the full duration.
        while(t < stone.duration - 1)
        {
            waitTime.Add(t);

            t += UnityEngine.Random.Range(0.2f, 1.5f);
        }

        waitTime.Add(stone.duration);
        waitTime.Add(stone.duration);
        waitTime.Add(stone.duration);

        // For example, duration 3 with offsets 0, 0.8, 1.5 plus 3, 3, 3 gives six hits, each
        // dealing one sixth of the damage, with gaps of 0, 0.8, 0.7, 1.5, 0, 0.
        float damageAmount = stone.damage / waitTime.Count;
        for (int i = waitTime.Count - 1; i >= 1; --i)
        {
            waitTime[i] -= waitTime[i - 1];
        }

        if (m_aiPlayer != null)
        {
            m_aiPlayer.BeTired(0.1f);
        }

        for (int i = 0; i < waitTime.Count; ++i)
        {
            // Zero gaps fire at once, so the first hit and the three final hits land without
            // waiting.
            if (waitTime[i] > 0)
            {
                yield return new WaitForSeconds(waitTime[i]);
            }

            SetDamage(damageAmount);
        }

        m_playSkill.Remove(key);
    }

    private System.Collections.IEnumerator UpdatePoison(Stone stone, int key)
    {
        float damageTickTime = 0.5f;
        float t = 0;
        // Damage is spread over half-second ticks, for example damage 100 over a 5-second duration
        // gives 10 ticks of 10.
        float damageAmount = stone.damage / (stone.duration / damageTickTime);
        while (t < stone.duration)
        {
            yield return new WaitForSeconds(damageTickTime);
            t += damageTickTime;
            SetDamage(damageAmount);
        }

        m_playSkill.Remove(key);
    }

    private System.Collections.IEnumerator UpdateDisease(Stone stone, int key, int value)
    {
        // Disease stays registered with its value for the stone's duration. Dispel removes it
        // early.
        m_activeSkill.AddActiveSkill(SecondaryAttribute.Disease, value);

        yield return new WaitForSeconds(stone.duration);

        m_activeSkill.RemoveActiveSkill(SecondaryAttribute.Disease);
        m_playSkill.Remove(key);
    }

    private System.Collections.IEnumerator UpdateVampire(Stone stone, int key, int value)
    {
        // The flag is cleared when the effect ends, or earlier by Dispel or OnStop.
        m_bReceiveVampire = true;

        yield return new WaitForSeconds(stone.duration);

        m_bReceiveVampire = false;
        m_playSkill.Remove(key);
    }

    /// <summary>
    /// One queued note event: the start or end of a note. It holds the decision reached for that
    /// event.
    /// </summary>
    private class NoteData
    {
        INote m_note;
        /// <summary>
        /// Set only on end entries, pointing to the matching start entry.
        /// </summary>
        public NoteData start;
        public NoteData(INote note, bool endTime)
        {
            m_note = note;
            isEndTime = endTime;
        }

        public NoteType type { get { return m_note.type; } }
        public List<float> comboTimes { get { return m_note.comboTimes; } }
        public bool isEndTime { get; private set; }
        public NoteDecision decision { get; set; }
    }

    /// <summary>
    /// One scheduled combo tick: when it is released, on the note clock, and the score it adds.
    /// </summary>
    private struct AddScoreData
    {
        public float time;
        public double score;

        public AddScoreData(float t, double s)
        {
            time = t;
            score = s;
        }
    }

    /// <summary>
    /// The equipped heal stone, with bActive true while its cooldown after use is running.
    /// </summary>
    private class HealStone
    {
        public bool bActive;
        public Stone stone;
    }
}
