/*
 * Holds the shared static state and rules for every on-screen note, plus the base contract that
 * each concrete note type overrides. Init copies the manager, note options, the judgement windows
 * from NoteSettings and the ring distances into statics, so it must run before any note plays;
 * most static accessors dereference the manager or the options. Subclasses judge touches through
 * CheckDecide, report results through SendDecide, and reach the manager through the protected
 * delegates. Sorting depth is handed out by a shared counter that steps downward and is reset per
 * session.
 */
using UnityEngine;
using System;
using PriveRen;

public abstract class UINote : MonoBehaviour 
{
    public delegate NoteDecision ChangeDecisionFunc(NoteDecision decide);

    /// <summary>
    /// Shared depth counter; it starts at -100 and only moves downward until ResetDepth or Init.
    /// </summary>
    private static int s_depth = -100;
    private static int s_nearDepth = -100;
    /// <summary>
    /// Setter-only: keeps the smallest depth ever released, so nearDepth holds the lowest sorting
    /// order handed back by a stopped note.
    /// </summary>
    protected static int releaseDepth
    {
        set { if (value < s_nearDepth) s_nearDepth = value; }
    }

    public static System.Action onBomb;

    public static int nearDepth
    {
        get
        {
            return s_nearDepth;
        }
    }

    public static int farDepth
    {
        get
        {
            return s_depth;
        }
    }

    /// <summary>
    /// Post-decrement: it returns the current value and then lowers the counter. Example: right
    /// after ResetDepth it returns -100, then -101, so notes set up later draw beneath earlier
    /// ones.
    /// </summary>
    public static int nextDepth
    {
        get
        {
            return s_depth--;
        }
    }

    protected static Vector3 startPosition { get; private set; }
    protected static AnimationCurve animationCurve { get; private set; }
    protected static AnimationCurve longCurve { get; private set; }
    public static NoteOption noteOption { get; private set; }


    public static Color startColor
    {
        get { return noteOption.startColor; }
    }
    public static Color duelStartColor
    {
        get { return noteOption.duelStart; }
    }
    public static Color duelColor
    {
        get { return noteOption.duelColor; }
    }

    #region static interface
    private static UINoteManager s_noteMgr;
    /// <summary>
    /// An optional hook through which every judgement passes last; it can replace the decision
    /// before it is returned.
    /// </summary>
    private static ChangeDecisionFunc s_decisionFunc;
    public static void SetDecisionFunc(ChangeDecisionFunc func)
    {
        s_decisionFunc = func;
    }

    public static float currentTime
    {
        get { return s_noteMgr.currentTime; }
    }
    public static float showTime
    {
        get { return s_noteMgr.showTime; }
    }
    public static float flashTime
    {
        get { return noteOption.flashTime; }
    }
    public static float duelTime
    {
        get { return noteOption.duelTime; }
    }

    public static bool isAuto
    {
        get { return s_noteMgr.isAuto; }
    }

    public static Vector3 NoteStartPosition
    {
        get { return startPosition; }
        set { startPosition = value; }
    }

    public static NotePool notePool
    {
        get { return s_noteMgr.notePool; }
    }

    public static int currentScore
    {
        get { return s_noteMgr.currentScore; }
    }

    protected static float greatTime { get; private set; }
    protected static float coolTime { get; private set; }
    protected static float goodTime { get; private set; }
    protected static float badTime { get; private set; }
    protected static float greatDist { get; private set; }
    protected static float coolDist { get; private set; }
    protected static float goodDist { get; private set; }
    protected static float badDist { get; private set; }
    protected static float noteSync { get; private set; }

    /// <summary>
    /// Returns the judgement for a touch at this moment. The auto paths are taken first. Otherwise,
    /// before noteTime the note's remaining distance is graded against the ring distances; at or
    /// after noteTime the lateness is graded against the time windows. If neither grades it, the
    /// result is NONE, which tells callers the touch is outside every window.
    /// </summary>
    protected static NoteDecision CheckDecide(float dist, float noteTime)
    {
        NoteDecision decide = NoteDecision.NONE;

        if (isAuto)
        {
            if (s_noteMgr.autoPlayer != null)
            {
                if (s_decisionFunc != null)
                {
                    // With an auto player and a hook set, any non-MISS result is lifted to GREAT
                    // before the hook sees it; without a hook, the player's raw decision is
                    // returned.
                    decide = s_noteMgr.autoPlayer.GetDecision();
                    if (decide != NoteDecision.MISS) decide = NoteDecision.GREAT;
                    return s_decisionFunc(decide);
                }
                else
                {
                    decide = s_noteMgr.autoPlayer.GetDecision();
                    return decide;
                }
            }
            else
            {
                if (s_decisionFunc != null)
                {
                    // Unity's integer Range excludes the upper bound, so rand is 1 to 49: a BAD
                    // about 1 time in 49, and GREAT otherwise.
                    int rand = UnityEngine.Random.Range(1, 50);
                    if (rand == 1)
                        decide = NoteDecision.BAD;
                    else
                        decide = NoteDecision.GREAT;

                    return s_decisionFunc(decide);
                }
                else
                {
                    // Same 1 to 49 draw: values 1, 2 and 3 give BAD, GOOD and COOL, and the other
                    // 46 give GREAT.
                    int rand = UnityEngine.Random.Range(1, 50);
                    if (rand == 1)
                        decide = NoteDecision.BAD;
                    else if (rand == 2)
                        decide = NoteDecision.GOOD;
                    else if (rand == 3)
                        decide = NoteDecision.COOL;
                    else
                        decide = NoteDecision.GREAT;

                    return decide;
                }
            }
        }

        if (currentTime < noteTime)
        {
            // The window bands are checked from tightest to widest. Example: if dist falls between
            // greatDist and coolDist, the result is COOL; at or beyond badDist, it stays NONE.
            if (dist < greatDist) decide = NoteDecision.GREAT;
            else if (dist < coolDist) decide = NoteDecision.COOL;
            else if (dist < goodDist) decide = NoteDecision.GOOD;
            else if (dist < badDist) decide = NoteDecision.BAD;
        }
        else
        {
            float time = Mathf.Abs(currentTime - noteTime);
            if (time < greatTime) decide = NoteDecision.GREAT;
            else if (time < coolTime) decide = NoteDecision.COOL;
            else if (time < goodTime) decide = NoteDecision.GOOD;
            else if (time < badTime) decide = NoteDecision.BAD;
        }

        if (s_decisionFunc != null)
            return s_decisionFunc(decide);
        return decide;
    }
    #endregion

    #region static function
    public static void Init(UINoteManager noteMgr)
    {
        // Order matters: noteOption must be set before the curves are read from it, and the depth
        // counters restart for the new session.
        s_noteMgr = noteMgr;
        noteOption = s_noteMgr.noteOption;
        animationCurve = noteOption.animationCurve;
        longCurve = noteOption.longOption.longCurve;

        s_depth = -100;
        s_nearDepth = -100;

        startPosition = noteMgr.decideRing.startPosition;

        noteSync = NoteSettings.NoteSyncTime;

        // 판정 시간
        greatTime = NoteSettings.DecideTime.great;
        coolTime = NoteSettings.DecideTime.cool;
        goodTime = NoteSettings.DecideTime.good;
        badTime = NoteSettings.DecideTime.bad;

        greatDist = noteMgr.decideRing.distanceGreat;
        coolDist = noteMgr.decideRing.distanceCool;
        goodDist = noteMgr.decideRing.distanceGood;
        badDist = noteMgr.decideRing.distanceBad;
    }

    public static void Destroy()
    {
        // Clears the static references so a later session must call Init again; the static
        // accessors need the manager until then.
        animationCurve = null;
        noteOption = null;
        s_noteMgr = null;
    }

    public static void ResetDepth()
    {
        s_depth = -100;
        s_nearDepth = -100;
    }
    #endregion

    #region action from sub
    /// <summary>
    /// Instance delegate, unlike the static ones below. All of these forward to whichever manager
    /// Init stored at the moment they are invoked.
    /// </summary>
    protected System.Action<int, NoteDecision> NotePress = (int id, NoteDecision decision) =>
    {
        s_noteMgr.playScore.NotePress(id, decision);
    };

    protected static System.Action<NoteKeyType, UINote> AddKey = (NoteKeyType key, UINote note) =>
    {
        s_noteMgr.AddNoteKey(key, note);
    };

    protected static System.Action<NoteKeyType, UINote> RemoveKey = (NoteKeyType key, UINote note) =>
    {
        s_noteMgr.RemoveNoteKey(key, note);
    };

    protected static System.Action<NoteType, UINote> RemoveNote = (NoteType type, UINote note) =>
    {
        s_noteMgr.RemoveNote(type, note);
    };

    protected static System.Action<NoteKeyType, NoteType> TouchEffect = (NoteKeyType key, NoteType type) =>
    {
        s_noteMgr.decideRing.TouchEffect(key, type);
    };
    #endregion

    protected enum NoteState
    {
        NONE = 0,
        SLEEP,
        MOVING,
        WAITING,
        STOP,
    }

    public INote note { get {return m_noteData; } }
    public virtual NoteType noteType { get { return NoteType.NONE; } }
    /// <summary>
    /// A note counts as playing in every state but NONE, including STOP while its particles finish.
    /// </summary>
    public bool isPlaying { get { return (m_state != NoteState.NONE); } }
    protected NoteState m_state;
    protected NoteDecision m_decide;
    protected INote m_noteData;
    protected float m_touchTime;

    /// <summary>
    /// The base virtuals do nothing; the touch handlers return false, meaning the touch was not
    /// consumed, and SetMiss returns true.
    /// </summary>
    public virtual void Play(INote noteData) {}
    public virtual void Play(UILinkNote linkNote, NoteLink linkeData){}
    public virtual void PlayBomb(NoteKeyType key, float playTime) {}
    public virtual void Stop() { }
    public virtual void Reset() { }
    public virtual bool SetMiss(){ return true; }
    public virtual bool OnTouchDown() { return false; }
    public virtual bool OnTouchDown(bool bChecked) { return false; }
    public virtual bool OnTouchUp() { return false; }
    public virtual bool OnTouchOut() { return false; }
    public virtual bool OnTouchMove(Vector2 delta) { return false; }

    public bool isDecided
    {
        get { return (m_decide != NoteDecision.NONE); }
    }
    protected bool isReplay
    {
        get { return PlayInfo.gameMode == GameMode.REPLAY; }
    }

    /// <summary>
    /// NONE for the key means the note's own key. The manager returns the decision that is kept in
    /// m_decide, so isDecided turns true. In auto mode, the auto player is told a note was taken.
    /// When recording, the touch time (0 if never set), the current time and the score are logged.
    /// </summary>
    protected void SendDecide(NoteDecision decide, NoteKeyType decideKey = NoteKeyType.NONE)
    {
        if(decideKey == NoteKeyType.NONE) decideKey = m_noteData.key;
        m_decide = s_noteMgr.AddDecide(this, decide, decideKey);

        if (isAuto && s_noteMgr.autoPlayer != null)
            s_noteMgr.autoPlayer.BeTired();

        if (PlayInfo.recordData != null)
        {
            PlayInfo.recordData.AddDecide(m_noteData.id, m_touchTime, currentTime, decide, s_noteMgr.currentScore);
        }
    }

    protected NoteDecision ReplayDecide(NoteKeyType decideKey, NoteDecision decision)
    {
        return s_noteMgr.ReplayDecide(this, decision, decideKey);
    }

    protected void AddExtraScore(double score, int combo)
    {
        // The points are added even with zero combo, but they are logged to the recording only
        // when combo is positive.
        int addedScore = s_noteMgr.playScore.AddNoteScore(score, combo);
        if (PlayInfo.recordData != null && combo > 0)
        {
            PlayInfo.recordData.AddExtraScore(currentTime, addedScore);
        }
    }

    protected static double GetDecideScore(NoteDecision decide)
    {
        return s_noteMgr.playScore.GetDecideScore(decide);
    }
}
