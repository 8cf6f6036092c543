/*
 * Runs one rhythm-game play session in Unity through a small state machine: NONE until Init, then
 * STOP, WAIT, PLAYING and PAUSE. Init must run first; it builds the note pool once, loads the
 * current track and creates the PlayScore. Play, PlayNext and the tool-mode Play overload reset
 * the chart clock and arm the audio. Each Update then advances the clock by tempo-scaled frame
 * time, starts the clip once the clock passes the sound offset, and spawns pooled notes showTime
 * seconds before they are due. Touches are routed per key lane to the notes registered by
 * AddNoteKey, and every judgment goes through AddDecide or ReplayDecide into the score, while
 * static events tell listeners about each state change.
 */
using UnityEngine;
using System;
using System.Collections;
using PriveRen;
using PriveRen.Replay;

public class UINoteManager : MonoBehaviour
{
    /// <summary>
    /// Holds a show-time transition in progress. Update lerps from start to end over
    /// noteOption.speedChangeTime, adds frame time to time, and clears changed once the transition
    /// has run its course.
    /// </summary>
    private class PlaySpeed
    {
        public bool changed;
        public float start;
        public float end;
        public float time;
    }

    /// <summary>
    /// Fixed array of per-key lists. The indexer and Add/Remove subtract one from the key's integer
    /// value, so a key valued 1 uses slot 0, and any value below 1 or above the size throws
    /// IndexOutOfRangeException.
    /// </summary>
    private class NoteListArray<T>
    {
        FastList<T>[] data;

        public NoteListArray( int size )
        {
            data = new FastList<T>[size];
            // Each slot gets its own list up front, so the indexer, Add, Remove and Clear never
            // meet a null slot.
            for ( int i = 0 ; i < data.Length ; ++i ) {
                data[i] = new FastList<T>( 16 );
            }
        }

        public FastList<T> this[NoteKeyType key] {
            get {
                return data[(int)key-1];
            }
        }

        public int Length {
            get {
                return data.Length;
            }
        }

        public void Add( NoteKeyType key, T item )
        {
            data[(int)key-1].Add( item );
        }

        public void Remove( NoteKeyType key, T item )
        {
            data[(int)key-1].Remove( item );
        }

        public void Clear()
        {
            for ( int i = 0 ; i < data.Length ; ++i ) {
                data[i].Clear();
            }
        }
    }

    /// <summary>
    /// Each static event is raised behind a null check: onInit from Init, Replay and Retry, onPlay
    /// from both Play overloads, onChangeTrack from PlayNext and Retry, and onBeat from Update.
    /// </summary>
    public static event Action onInit;
    public static event Action onPlay;
    public static event Action onStop;
    public static event Action onPause;
    public static event Action onResume;
    public static event Action onBeat;
    public static event Action onChangeTrack;
    public static event Action<SpeedMode> onChangeSpeed;

    public UIPlayStatus playStatus;
    public UIDecideRing decideRing;
    public NoteOption noteOption;

    /// <summary>
    /// True once Init has set the state to STOP. Nothing in this class sets the state back to NONE.
    /// </summary>
    public bool isInit {
        get {
            return m_iPlayState != ePlayState.ST_NONE;
        }
    }

    public bool isPause {
        get {
            return m_iPlayState == ePlayState.ST_PAUSE;
        }
    }

    public float currentTime {
        get {
            return m_currentTime;
        }
    }

    /// <summary>
    /// Fraction of the track that has elapsed, for example 45 s into a 90 s track gives 0.5. It is
    /// 0 before any track is loaded.
    /// </summary>
    public float currnetPos {
        get {
            return ( m_noteTrack != null ) ? m_currentTime / m_noteTrack.playTime : 0;
        }
    }

    public float showTime {
        get {
            return m_showTime;
        }
    }

    public int currentScore {
        get {
            return m_score.nScore;
        }
    }

    public MusicRank currentRank {
        get {
            return m_score.Rank;
        }
    }

    /// <summary>
    /// Same fraction as currnetPos: elapsed chart time divided by the track length, or 0 with no
    /// track.
    /// </summary>
    public float currentPos {
        get {
            return ( m_noteTrack != null ) ? m_currentTime / m_noteTrack.playTime : 0;
        }
    }

    public bool isPlaying {
        get {
            return m_iPlayState == ePlayState.ST_PLAYING;
        }
    }

    public bool isStop {
        get {
            return m_iPlayState == ePlayState.ST_STOP;
        }
    }

    /// <summary>
    /// The auto-play flag has no effect while a replay is showing.
    /// </summary>
    public bool isAuto {
        get {
            return m_bAutoPlay && (PlayInfo.gameMode != GameMode.REPLAY);
        }
    }

    public PlayScore playScore {
        get {
            return m_score;
        }
    }

    public SpeedMode speedMode {
        get {
            return m_speedMode;
        }
    }

    public NotePool notePool {
        get {
            return m_notePool;
        }
    }

    public AIPlayer autoPlayer {
        get {
            return m_aiPlayer;
        }
    }

    /// <summary>
    /// Fetches the AudioSource lazily, for callers that may run before Awake.
    /// </summary>
    public AudioSource audioSource {
        get {
            if ( m_audio == null ) {
                m_audio = GetComponent<AudioSource>();
            }
            return m_audio;
        }
    }

    public GameObject ShortNotePrefab;
    public GameObject LongNotePrefab;
    public GameObject LinkNotePrefab;
    public GameObject LinkTailNotePrefab;
    public GameObject BombNotePrefab;
    public AudioLowPassFilter audioFilter;

    /// <summary>
    /// Index of the next noteList entry to spawn, and of the next tempoList entry to apply. Both
    /// are reset to 0 wherever the clock is reset.
    /// </summary>
    private int m_iShowNote = 0;
    private int m_iShowTempo = 0;
    private bool m_bInit = false;
    private bool m_bAutoPlay = false;
    private bool m_bBattleStop = false;

    /// <summary>
    /// Chart clock in seconds, advanced by frame time times m_tempoScale.
    /// </summary>
    private float m_currentTime = 0;
    /// <summary>
    /// How many seconds before its playTime a note is spawned. It comes from the speed mode and can
    /// be eased through m_playSpeed.
    /// </summary>
    private float m_showTime = 0;
    /// <summary>
    /// Chart time at which the audio clip starts. m_bSoundReady stays true while that start is
    /// still pending.
    /// </summary>
    private float m_soundTime = 0;
    private bool m_bSoundReady = false;
    private float m_nextBeatTime = 0;
    private AudioSource m_audio;
    private SpeedMode m_speedMode;

    private PlayScore m_score;
    private ePlayState m_iPlayState = ePlayState.ST_NONE;
    private Transform m_rootTransform;
    private DateTime m_battlePauseTime;
    private NotePool m_notePool;
    private PlaySpeed m_playSpeed = new PlaySpeed();
    private NoteTrack m_noteTrack;
    /// <summary>
    /// Active notes per lane. LINKTAIL notes go to m_keyLinkNote and every other type to m_keyNote,
    /// so touch routing and bomb placement can treat them apart.
    /// </summary>
    private NoteListArray<UINote> m_keyNote = new NoteListArray<UINote>(6);
    private NoteListArray<UINote> m_keyLinkNote = new NoteListArray<UINote>(6);
    private bool m_bMissionFailed = false;
    private AIPlayer m_aiPlayer;
    /// <summary>
    /// Ratio of the last applied tempo change to the track's base tempo. It is 1 until a change is
    /// reached.
    /// </summary>
    private float m_tempoScale = 1;
    /// <summary>
    /// Handle to the PlayWait coroutine, kept so Stop can cancel it.
    /// </summary>
    private Coroutine m_playWait;

    /// <summary>
    /// WAIT is the delay between starting a track and the clock running. Update returns at once in
    /// NONE and WAIT.
    /// </summary>
    private enum ePlayState
    {
        ST_NONE,
        ST_STOP,
        ST_PLAYING,
        ST_PAUSE, 
        ST_WAIT
    }

    void Awake()
    {
        if ( m_audio == null ) {
            m_audio = GetComponent<AudioSource>();
        }
    }

	/// <summary>
	/// PlayScore's events are static, so this instance subscribes while enabled and OnDisable
	/// removes the same handlers. That keeps a disabled manager from receiving scoring callbacks.
	/// </summary>
	void OnEnable()
    {
        PlayScore.onFailedEvent += OnPlayFailed;
        PlayScore.onNoteEndEvent += OnNoteEnd;
        if ( m_aiPlayer != null ) {
            PlayScore.onReceiveStoneEvent += m_aiPlayer.OnReceiveStone;
        }
    }

    void OnDisable()
    {
        PlayScore.onFailedEvent -= OnPlayFailed;
        PlayScore.onNoteEndEvent -= OnNoteEnd;
        if ( m_aiPlayer != null ) {
            PlayScore.onReceiveStoneEvent -= m_aiPlayer.OnReceiveStone;
        }
    }

	// Update is called once per frame
	void Update()
    {
        // In STOP and PAUSE the clock is frozen, but the beat, tempo and spawn steps below still
        // run against the frozen time.
        if ( m_iPlayState == ePlayState.ST_NONE || m_iPlayState == ePlayState.ST_WAIT ) {
            return;
        }

        if ( m_iPlayState == ePlayState.ST_PLAYING ) {
            // At a tempo 1.5 times the base, one real second moves the chart clock by 1.5 seconds.
            m_currentTime += Time.deltaTime * m_tempoScale;//Noticed myself : Song soundtime is also connected with Tempo.

            // Starts the clip once, on the first frame the clock reaches m_soundTime. The start
            // position makes up for any overshoot.
            if ( m_bSoundReady && m_currentTime >= m_soundTime ) {
                // Chart time runs faster or slower than audio time under tempo changes. Each
                // segment between changes adds its chart length times baseTempo/tempo to the audio
                // time. Example: m_soundTime 1, base 120, a change to 240 at 3, clock 5. Then
                // (3-1)*1 = 2, plus (5-3)*0.5 = 1, so the audio starts at 3 s.
                if ( m_noteTrack.tempoList.Count > 0 ) {
                    float soundTime = 0;
                    float tempTime = m_soundTime;
                    float tempTempo = 1;
                    for ( int i = 0 ; i < m_noteTrack.tempoList.Count ; ++i ) {
                        INote tempNote = m_noteTrack.tempoList[i];
                        if ( tempNote.playTime < m_currentTime ) {
                            soundTime += ( tempNote.playTime - tempTime ) * tempTempo;
                            tempTime = tempNote.playTime;
                            tempTempo = ( m_noteTrack.baseTempo / tempNote.tempo );
                        } else {
                            break;
                        }
                    }
                    soundTime += ( m_currentTime - tempTime ) * tempTempo;
                    m_audio.time = soundTime;
                } else {
                    // With no tempo changes the audio offset is just the overshoot. For example, a
                    // clock of 2.02 against a sound time of 2.0 starts the clip at 0.02 s.
                    m_audio.time = m_currentTime - m_soundTime;
                }
                // Time.deltaTime already carries Time.timeScale, so the pitch is set to the same
                // scale to keep the audio in step with the clock.
                m_audio.pitch = Time.timeScale;
                m_audio.Play();
                // Cleared so the clip starts only once. OnChangeSoundSync, PlaySound and Resume
                // set it again to restart the audio.
                m_bSoundReady = false;
            }

            //SpeedChange
            if ( m_playSpeed.changed ) {
                // Example: speedChangeTime 0.5, start 1.0, end 0.6, elapsed 0.25 gives a show time
                // of 0.8. The elapsed time is added after use, so the first frame uses t = 0.
                if ( m_playSpeed.time < noteOption.speedChangeTime ) {
                    m_showTime = Mathf.Lerp( m_playSpeed.start, m_playSpeed.end, m_playSpeed.time / noteOption.speedChangeTime );
                } else {
                    m_showTime = m_playSpeed.end;
                    m_playSpeed.changed = false;
                }
                m_playSpeed.time += Time.deltaTime;
            }

            if ( PlayInfo.isPreview && m_currentTime >= PlayInfo.previewTime ) {//Preview Playtime : 30s
                OnPlayComplete( false );
                return;
            }
            // In half mode the track ends at halfPlayTime rather than playTime. NextMusic decides
            // between moving on with PlayNext and finishing the session.
            if ( PlayInfo.isHalfMode && m_currentTime >= m_noteTrack.halfPlayTime ) {
                if ( PlayInfo.NextMusic() ) {
                    PlayNext();
                } else {
                    OnPlayComplete( true );
                }
                return;
            }
            if ( m_currentTime >= m_noteTrack.playTime ) {
                if ( PlayInfo.NextMusic() ) {
                    PlayNext();
                } else {
                    OnPlayComplete( true );
                }
                return;
            }
            // OnPlayFailed only flags a mission failure. The stop and the failed completion happen
            // here, on the next frame that runs PLAYING.
            if ( m_bMissionFailed ) {
                m_bMissionFailed = false;
                Stop();
                m_score.PlayComplete( false );
                return;
            }
        }

        // Fires onBeat unless the audio is still waiting to start, then schedules the next beat
        // 0.05 s before the next boundary. Example: beatTime 0.5 and clock 1.23 give (int)2.46 =
        // 2, so the next beat is 0.5*3 - 0.05 = 1.45.
        if ( m_currentTime >= m_nextBeatTime ) {
            if ( !m_bSoundReady && onBeat != null) {
                onBeat();
            }
            m_nextBeatTime = m_noteTrack.beatTime * ( (int)( m_currentTime / m_noteTrack.beatTime ) + 1 ) - 0.05f;
        }

        // Applies at most one tempo change per frame.
        if ( m_iShowTempo < m_noteTrack.tempoList.Count ) {
            INote note = m_noteTrack.tempoList[m_iShowTempo];
            if ( note.playTime <= currentTime ) {
                m_tempoScale = note.tempo / m_noteTrack.baseTempo;
                m_iShowTempo++;
            }
        }

        // In preview, spawning stops once a spawned note would land at or after previewTime.
        if ( PlayInfo.isPreview ) {
            if ( m_currentTime >= ( PlayInfo.previewTime - m_showTime ) ) {
                return;
            }
        }

        // Spawns every note whose spawn moment has been reached, several per frame if needed. With
        // a show time of 1.2, a note at 10 s spawns at clock 8.8. Entries that are not notes only
        // advance the index.
        while ( m_iShowNote < m_noteTrack.noteList.Count ) {
            INote note = m_noteTrack.noteList[m_iShowNote];
            if ( note.playTime - m_showTime <= currentTime ) {

                if ( note.isNote ) {
                    // In half mode, notes that end at or past halfNoteTime (within 0.001 s) are
                    // skipped, not shown.
                    if ( PlayInfo.isHalfMode && ( note.endTime >= m_noteTrack.halfNoteTime - 0.001f ) ) {
                        m_iShowNote++;
                        continue;
                    }

                    UINote uiNote = m_notePool.GetNote( note.type );
                    uiNote.Play( note );//Note to UINote
                }

                m_iShowNote++;
            } else {
                break;
            }
        }
	}

    /// <summary>
    /// The score's per-frame step runs after all Updates, with the clock as advanced this frame.
    /// </summary>
    void LateUpdate()
    {
        if ( m_iPlayState == ePlayState.ST_PLAYING ) {
            m_score.LateUpdate( m_currentTime );
        }
    }

    /// <summary>
    /// The replay callbacks are lambdas that capture this instance, so they are cleared when it is
    /// destroyed. UINote.Destroy is the static counterpart to the UINote.Init call in Init.
    /// </summary>
    void OnDestroy()
    {
        //Clear Replay Event
        if ( PlayInfo.replayData != null ) {
            IReplayAction replay = PlayInfo.replayData.iActions;
            replay.onFailed = null;
            replay.onTouch = null;
            replay.onSpeed = null;
            replay.onAddScore = null;
            replay.onScore = null;
        }
        UINote.Destroy();
    }

    /// <summary>
    /// The pool and the static note setup are created only on the first call. Every call reloads
    /// the track from PlayInfo.curMusic, makes a fresh score and puts the manager in STOP. Update,
    /// Play and Stop dereference the track and pool, so Init must run before them.
    /// </summary>
    public void Init()
    {
        if ( !m_bInit ) {
            m_bInit = true;
            m_rootTransform = transform;

            //Create Note Pool
            m_notePool = new NotePool( new NotePool.CreateAction( CreateNote ) );
            m_notePool.CreatPool( NoteType.SHORT, 40 );
            m_notePool.CreatPool( NoteType.LONG, 10 );
            m_notePool.CreatPool( NoteType.LINK, 10 );
            m_notePool.CreatPool( NoteType.LINKTAIL, 36 );
            m_notePool.CreatPool( NoteType.BOMB, 10 );

            //Init UINote Static Member
            UINote.Init( this ); 
        }

        m_noteTrack = PlayInfo.curMusic.noteTrack;

        //Score Init
        m_score = new PlayScore( m_noteTrack );
        playStatus.Init();
        m_bSoundReady = false;
        m_bBattleStop = false;

        m_iPlayState = ePlayState.ST_STOP;

        audioFilter.enabled = false;

        if ( onInit != null ) {
            onInit();
        }
    }

    /// <summary>
    /// Calling this while paused, playing or waiting first runs Stop, which clears the spawned
    /// notes and audio. Replay mode takes the recorded speed, drives the recorded actions from
    /// UpdateReplay and disables touch. Every other mode takes its speed from the player's options
    /// or the mission and enables touch.
    /// </summary>
    public bool Play()
    {
        if ( m_iPlayState != ePlayState.ST_STOP ) {
            Stop();//Trap For Play While Pause
        }

        m_iShowNote = 0;
        m_iShowTempo = 0;
        m_currentTime = 0;
        m_bBattleStop = false;
        m_bMissionFailed = false;
        m_tempoScale = 1;

        UINote.ResetDepth();

        switch ( PlayInfo.gameMode ) {
        case GameMode.SINGLE:
            m_speedMode = Me.gameOption.speed;
            decideRing.touchEnable = true;
            break;
        case GameMode.BATTLE:
            m_speedMode = Me.gameOption.speed;
            decideRing.touchEnable = true;
            break;
        case GameMode.REPLAY:
            m_speedMode = PlayInfo.replayData.speed;
            StartCoroutine( UpdateReplay() );
            decideRing.touchEnable = false;
            break;
        case GameMode.TUTORIAL:
            m_speedMode = Me.gameOption.speed;
            decideRing.touchEnable = true;
            break;
        case GameMode.MISSION:
            SpeedMode mode;
            if ( PlayInfo.mission.GetSpeedMode( out mode ) ) {
                m_speedMode = mode;
            } else {
                m_speedMode = Me.gameOption.speed;
            }
            decideRing.touchEnable = true;
            break;
        default:
            m_speedMode = Me.gameOption.speed;
            decideRing.touchEnable = true;
            break;
        }

        // The show time jumps straight to the new speed, and any pending transition is dropped.
        m_showTime = m_speedMode.ToFloat();

        m_playSpeed.changed = false;

        // Only assigns and arms the clip; Update actually starts it once the clock reaches
        // m_soundTime.
        PlaySound();

        // The first beat comes just before the first boundary: with a beatTime of 0.5 at clock 0
        // it falls at 0.49.
        m_nextBeatTime = m_noteTrack.beatTime * ( (int)( m_currentTime / m_noteTrack.beatTime ) + 1 ) - 0.01f;

        if ( onPlay != null ) {
            onPlay();
        }

        // With music, the manager waits 2 s in WAIT, where Update does nothing and the clock stays
        // at 0. Without music it starts at once.
        if ( PlayInfo.curMusic.music != null ) {
            m_iPlayState = ePlayState.ST_WAIT;
            m_playWait = StartCoroutine( PlayWait( 2.0f ) );
        } else {
            m_iPlayState = ePlayState.ST_PLAYING;
        }

        return true;
    }

    /// <summary>
    /// Moves to the next track in the same session. The score carries over through SetNextTrack,
    /// and Stop is not called, so notes already in the pool are not cleared.
    /// </summary>
    private void PlayNext()
    {
        m_noteTrack = PlayInfo.curMusic.noteTrack;

        m_score.SetNextTrack( m_noteTrack );

        m_iShowNote = 0;
        m_iShowTempo = 0;
        m_currentTime = 0;
        m_tempoScale = 1;

        UINote.ResetDepth();

        PlaySound();

        m_nextBeatTime = m_noteTrack.beatTime * ( (int)( m_currentTime / m_noteTrack.beatTime ) + 1 ) - 0.01f;

        if ( onChangeTrack != null ) {
            onChangeTrack();
        }

        m_iPlayState = ePlayState.ST_WAIT;
        m_playWait = StartCoroutine( PlayWait( 2.0f ) );
    }

    /// <summary>
    /// Stop cancels this coroutine through m_playWait, so it cannot switch the state to PLAYING
    /// after a stop.
    /// </summary>
    IEnumerator PlayWait( float waitTime )
    {
        yield return new WaitForSeconds( waitTime );
        m_iPlayState = ePlayState.ST_PLAYING;
    }

    /// <summary>
    /// Tool-mode seek: curPos is a fraction of the track, so 0.25 on an 80 s track puts the clock
    /// at 20 s. It works only while not playing. It applies the last tempo change before that time
    /// and skips notes that are already due. With bPlay false the state is left as it was, so
    /// Update spawns the upcoming notes around the frozen time.
    /// </summary>
    public bool Play( float curPos, bool bPlay )
    {
        if ( m_noteTrack == null ) {
            return false;
        }
        if ( PlayInfo.gameMode != GameMode.TOOL ) {
            return false;
        }

        if ( !isPlaying ) {
            m_notePool.Clear();
            m_keyNote.Clear();
            m_keyLinkNote.Clear();

            m_currentTime = curPos * m_noteTrack.playTime;
            m_iShowNote = 0;
            m_iShowTempo = 0;
            m_tempoScale = 1;

            while ( m_iShowTempo < m_noteTrack.tempoList.Count ) {
                if ( m_noteTrack.tempoList[m_iShowTempo].playTime < m_currentTime ) {
                    m_tempoScale = m_noteTrack.tempoList[m_iShowTempo].tempo / m_noteTrack.baseTempo;
                    m_iShowTempo++;
                } else {
                    break;
                }
            }

            while ( m_iShowNote < m_noteTrack.noteList.Count ) {
                if ( m_noteTrack.noteList[m_iShowNote].playTime < m_currentTime ) {
                    m_iShowNote++;
                } else {
                    break;
                }
            }

            // Goes straight to PLAYING with no wait. Because the clock is already past
            // m_soundTime, Update starts the clip part-way through at the matching position.
            if ( bPlay ) {
                m_score.Reset();
                m_iPlayState = ePlayState.ST_PLAYING;
                PlaySound();
            }

            m_nextBeatTime = m_noteTrack.beatTime * ( (int)( m_currentTime / m_noteTrack.beatTime ) + 1 ) - 0.01f;

            if ( onPlay != null ) {
                onPlay();
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing if already stopped. Otherwise it cancels any pending wait, resets the clock and
    /// counters, stops the sound by mode, and empties the pool and both lane lists.
    /// </summary>
    public void Stop()
    {
        if ( m_iPlayState == ePlayState.ST_STOP ) {
            return;
        }

        m_iPlayState = ePlayState.ST_STOP;
        if ( m_playWait != null ) {
            StopCoroutine( m_playWait );
            m_playWait = null;
        }

        m_currentTime = 0;
        m_iShowNote = 0;
        m_iShowTempo = 0;
        m_bBattleStop = false;
        m_bMissionFailed = false;
        m_tempoScale = 1;

        StopSound();

        m_notePool.Clear();
        m_keyNote.Clear();
        m_keyLinkNote.Clear();

        audioFilter.enabled = false;

        if ( onStop != null ) {
            onStop();
        }
    }

    /// <summary>
    /// In battle the wall-clock pause time is stored on every call, before the state is checked,
    /// and BattleResume uses it. Pausing while already paused counts as success. WAIT and STOP
    /// return false.
    /// </summary>
    public bool Pause()
    {
        if ( PlayInfo.gameMode == GameMode.BATTLE ) {
            m_battlePauseTime = DateTime.Now;
        }

        if ( isPlaying ) {
            m_iPlayState = ePlayState.ST_PAUSE;
            // Stops the sound immediately; Resume re-arms the clip and Update restarts it at the
            // clock's position.
            StopSound( 0 );

            if ( onPause != null ) {
                onPause();
            }

            return true;
        } else if ( isPause ) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only a paused manager resumes. Battle mode goes through BattleResume instead of continuing
    /// from the frozen clock.
    /// </summary>
    public bool Resume()
    {
        if ( m_iPlayState == ePlayState.ST_PAUSE ) {

            if ( PlayInfo.gameMode == GameMode.BATTLE ) {
                BattleResume();
            } else {
                m_iPlayState = ePlayState.ST_PLAYING;
                PlaySound();
                if ( onResume != null ) {
                    onResume();
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// In battle, pause time is not free. The real seconds spent paused are added to the clock. For
    /// example, 3 s paused at 40 s gives 43 s. Every note whose spawn moment was passed in that gap
    /// is scored as a MISS without being shown, stopping early if the score fails. Tempo changes
    /// that were passed are applied, and then the track either completes or resumes.
    /// </summary>
    private void BattleResume()
    {
        m_currentTime += (float)( DateTime.Now - m_battlePauseTime ).TotalSeconds;

        while ( m_iShowNote < m_noteTrack.noteList.Count ) {
            INote note = m_noteTrack.noteList[m_iShowNote];
            if ( note.playTime - m_showTime <= currentTime ) {

                if ( note.isNote ) {
                    m_score.Decide( NoteDecision.MISS, note.type == NoteType.SHORT );

                    if ( m_score.failed ) {
                        break;
                    }
                }

            } else {
                break;
            }

            m_iShowNote++;
        }

        if ( !m_score.failed ) {
            while ( m_iShowTempo < m_noteTrack.tempoList.Count ) {
                INote note = m_noteTrack.tempoList[m_iShowTempo];
                if ( note.playTime <= currentTime ) {
                    m_tempoScale = m_noteTrack.tempoList[m_iShowTempo].tempo / m_noteTrack.baseTempo;
                } else {
                    break;
                }
                m_iShowTempo++;
            }
        }

        if ( m_currentTime >= m_noteTrack.playTime ) {
            OnPlayComplete( true );
        } else {
            m_iPlayState = ePlayState.ST_PLAYING;
            PlaySound();

            if ( onResume != null ) {
                onResume();
            }
        }
    }

    /// <summary>
    /// Turns auto off, stops, and restarts the same track with a fresh score. Play is called by
    /// name after 0.1 s.
    /// </summary>
    public void Replay()
    {
        m_bAutoPlay = false;
        Stop();

        m_score = new PlayScore( m_noteTrack );
        playStatus.Init();

        if ( onInit != null ) {
            onInit();
        }

        Invoke( "Play", 0.1f );
    }

    /// <summary>
    /// Unlike Replay, it reloads the track from PlayInfo.curMusic, since PlayNext may have moved
    /// on. It also clears the recorded notes and raises onChangeTrack so listeners rebuild for that
    /// track.
    /// </summary>
    public void Retry()
    {
        Stop();

        m_noteTrack = PlayInfo.curMusic.noteTrack;

        m_score = new PlayScore( m_noteTrack );
        playStatus.Init();

        if ( PlayInfo.recordData != null ) {
            PlayInfo.recordData.ResetNote();
        }

        if ( onInit != null ) {
            onInit();
        }

        if ( onChangeTrack != null ) {
            onChangeTrack();
        }

        Invoke( "Play", 0.1f );
    }

    /// <summary>
    /// Used while a replay is showing. It ignores the failed and battle-stop checks and the score's
    /// adjusted decision, and returns the recorded decision as given.
    /// </summary>
    public NoteDecision ReplayDecide( UINote note, NoteDecision decide, NoteKeyType decideKey )
    {
        if ( m_iPlayState == ePlayState.ST_STOP ) {
            return NoteDecision.NONE;
        }

        m_score.Decide( decide, note.noteType == NoteType.SHORT );

        if ( decide != NoteDecision.NONE && decide != NoteDecision.MISS ) {
            decideRing.DecideEffect( decideKey, note.noteType );
        }

        return decide;
    }

    /// <summary>
    /// Judgments are dropped once the score has failed, after SetBattleStop, or while stopped. The
    /// decision returned by the score is the one used for effects, AI recovery and vibration.
    /// </summary>
    public NoteDecision AddDecide( UINote note, NoteDecision decide, NoteKeyType decideKey )
    {
        if ( m_score.failed || m_bBattleStop ) {
            return NoteDecision.NONE;
        }

        if ( m_iPlayState == ePlayState.ST_STOP ) {
            return NoteDecision.NONE;
        }

        decide = m_score.Decide( decide, note.noteType == NoteType.SHORT );

        if ( decide != NoteDecision.NONE && decide != NoteDecision.MISS ) {
            decideRing.DecideEffect( decideKey, note.noteType );
            // In auto play no real touch shows a touch effect, so one is drawn here for each hit.
            if ( isAuto ) {
                decideRing.TouchEffect( decideKey, note.noteType );
            }
        }

        if ( m_aiPlayer != null ) {
            if ( decide == NoteDecision.MISS ) {
                m_aiPlayer.Recover( 0.3f );
            } else if ( decide == NoteDecision.BAD ) {
                m_aiPlayer.Recover( 0.2f );
            }
        }

        if ( decide == NoteDecision.MISS ) {
            if ( Me.gameOption.vibration ) {
                Handheld.Vibrate();
            }
        }

        return decide;
    }

    /// <summary>
    /// Handles the end of notes in half mode. Audio still playing before halfPlayTime fades out
    /// over the time that remains; otherwise it stops now. Clearing m_bSoundReady keeps Update from
    /// starting the clip later.
    /// </summary>
    private void OnNoteEnd()
    {
        if ( PlayInfo.isHalfMode) {
            if ( m_audio.clip != null ) {
                if ( m_audio.isPlaying && m_noteTrack.halfPlayTime > m_currentTime ) {
                    StartCoroutine( SoundFadeOut( m_noteTrack.halfPlayTime - m_currentTime ) );
                } else {
                    m_audio.Stop();
                }
            }
            m_bSoundReady = false;
        }
    }

    // NotesUI
    public void AddNoteKey( NoteKeyType key, UINote note )
    {
        if ( PlayInfo.gameMode != GameMode.REPLAY ) {
            if ( note.noteType != NoteType.LINKTAIL ) {
                m_keyNote.Add( key, note );
            } else {
                m_keyLinkNote.Add( key, note );
            }
        }
    }

    public void RemoveNoteKey( NoteKeyType key, UINote note )
    {
        if ( PlayInfo.gameMode != GameMode.REPLAY ) {
            if ( note.noteType != NoteType.LINKTAIL ) {
                m_keyNote.Remove( key, note );
            } else {
                m_keyLinkNote.Remove( key, note );
            }
        }
    }

    public void RemoveNote( NoteType type, UINote note )
    {
        m_notePool.ReleaseNote( type, note );
    }

    /// <summary>
    /// Spawns a bomb at the spawn edge, currentTime + showTime, on a random key from 1 to 6
    /// (Random.Range's upper bound is exclusive). It tries each of the six keys once, wrapping from
    /// 6 to 1, and returns false if none is free. With a timePerGrid of 0.1, lockTimeMin is 0.11
    /// and lockTimeMax is 0.3.
    /// </summary>
    public bool AddBombNote()
    {
        NoteKeyType key = (NoteKeyType)UnityEngine.Random.Range( (int)( NoteKeyType.KEY_1 ), (int)( NoteKeyType.KEY_6 + 1 ) );//Convert to NoteKeyType.KEY_1~6
        float playTime = this.currentTime + m_showTime;
        float lockTimeMin = m_noteTrack.timePerGrid * 1.1f;
        float lockTimeMax = m_noteTrack.timePerGrid * 3;

        for ( int i = 0 ; i < 6 ; i++ ) {
            bool isOverlapped = false;

            NoteKeyType minKey, maxKey;
            // Keys 1 to 3 and 4 to 6 form two halves; a bomb is checked against every lane in its
            // own half.
            if ( key <= NoteKeyType.KEY_3 ) {
                minKey = NoteKeyType.KEY_1;
                maxKey = NoteKeyType.KEY_3;
            } else {
                minKey = NoteKeyType.KEY_4;
                maxKey = NoteKeyType.KEY_6;
            }

            // The half is blocked if any of its lanes holds a link tail, or if the lane's last
            // active note is a link or bomb. It is also blocked by a short note within lockTimeMin
            // of the bomb, or a long note that ends within lockTimeMin of it.
            for ( NoteKeyType j = minKey ; j <= maxKey ; j++ ) {
                if ( m_keyLinkNote[j].Count > 0 ) {
                    isOverlapped = true;
                } else if ( m_keyNote[j].Count > 0 ) {
                    UINote note = m_keyNote[j][m_keyNote[j].Count - 1];
                    if ( note.noteType == NoteType.SHORT ) {
                        if ( playTime - note.note.playTime < lockTimeMin ) {
                            isOverlapped = true;
                        }
                    } else if ( note.noteType == NoteType.LONG ) {
                        if ( playTime - note.note.longTime < lockTimeMin ) {
                            isOverlapped = true;
                        }
                    } else if ( note.noteType == NoteType.LINK ) {
                        isOverlapped = true;
                    } else if ( note.noteType == NoteType.BOMB ) {
                        isOverlapped = true;
                    }
                }
            }

            if ( !isOverlapped ) {
                // Scans notes not yet spawned that are due within lockTimeMax of the bomb. A note
                // on the bomb's own key blocks it, as does a note in the same half within
                // lockTimeMin.
                for ( int j = m_iShowNote ; j < m_noteTrack.noteList.Count ; j++ ) {
                    INote note = m_noteTrack.noteList[j];
                    if ( note.playTime - playTime >= lockTimeMax ) {
                        break;
                    }

                    if ( note.key == key ) {
                        isOverlapped = true;
                        break;
                    }
                    if ( Mathf.Abs( note.playTime - playTime ) <= lockTimeMin ) {
                        if ( key <= NoteKeyType.KEY_3 ) {
                            if ( note.key <= NoteKeyType.KEY_3 ) {
                                isOverlapped = true;
                                break;
                            }
                        } else {
                            if ( note.key > NoteKeyType.KEY_3 ) {
                                isOverlapped = true;
                                break;
                            }
                        }
                    }
                }

                if ( !isOverlapped ) {
                    UINote note = m_notePool.GetNote( NoteType.BOMB );
                    note.PlayBomb( key, playTime );
                    return true;
                }
            }


            // Moves to the next key, wrapping from 6 back to 1.
            key = (NoteKeyType)( (int)key + 1 );// key++
            if ( (int)key > 6 ) {
                key = NoteKeyType.KEY_1;
            }
        }

        return false;
    }

    public void RemoveBombNote()
    {
        m_notePool.ReleaseBomb();
    }

    /// <summary>
    /// Link tails get the touch first, and each one is told whether an earlier tail already took
    /// it. If any tail took it, the lane's head note is left alone. Otherwise only the first note
    /// in the lane list is tried. A touch that hit nothing is drawn with type NONE and logged as an
    /// empty touch at the current clock.
    /// </summary>
    public void OnTouchDown( NoteKeyType key )
    {
        if ( !isPlaying ) {
            return;
        }

        NoteType type = NoteType.NONE;

        bool isOverlapped = false;
        for ( int i = 0 ; i < m_keyLinkNote[key].Count ; ++i ) {
            isOverlapped |= m_keyLinkNote[key][i].OnTouchDown( isOverlapped );
        }

        if ( isOverlapped ) {
            return;
        }

        if ( m_keyNote[key].Count > 0 ) {
            UINote note = m_keyNote[key][0];
            if ( note.OnTouchDown() ) {
                type = note.noteType;
            }
        }

        decideRing.TouchEffect( key, type );
        if ( type == NoteType.NONE && PlayInfo.recordData != null ) {
            PlayInfo.recordData.AddTouchEmpty( m_currentTime, key );
        }
    }

    /// <summary>
    /// Every link tail in the lane is released, but only the first regular note.
    /// </summary>
    public void OnTouchUp( NoteKeyType iKey )
    {
        if ( !isPlaying ) {
            return;
        }

        for ( int i = 0 ; i < m_keyLinkNote[iKey].Count ; ++i ) {
            m_keyLinkNote[iKey][i].OnTouchUp();
        }

        if ( m_keyNote[iKey].Count > 0 ) {
            m_keyNote[iKey][0].OnTouchUp();
        }
    }

    public void OnTouchOut( NoteKeyType iKey )
    {
        if ( !isPlaying ) {
            return;
        }

        for ( int i = 0 ; i < m_keyLinkNote[iKey].Count ; ++i ) {
            m_keyLinkNote[iKey][i].OnTouchOut();
        }

        if ( m_keyNote[iKey].Count > 0 ) {
            m_keyNote[iKey][0].OnTouchOut();
        }
    }

    /// <summary>
    /// Drag deltas go only to the lane's first regular note, not to link tails.
    /// </summary>
    public void OnTouchMove( NoteKeyType iKey, Vector2 delta )
    {
        if ( !isPlaying ) {
            return;
        }

        if ( m_keyNote[iKey].Count > 0 ) {
            m_keyNote[iKey][0].OnTouchMove( delta );
        }
    }

    /// <summary>
    /// From here on AddDecide ignores judgments, until Play or Stop clears the flag.
    /// </summary>
    public void SetBattleStop()
    {
        m_bBattleStop = true;
    }

    /// <summary>
    /// Ignored outside tutorial mode.
    /// </summary>
    public void OnTutorialAuto( bool bEnabled )
    {
        if ( PlayInfo.gameMode == GameMode.TUTORIAL ) {
            m_bAutoPlay = bEnabled;
        }
    }

    public void SetToolAuto( bool bAuto )
    {
        m_bAutoPlay = bAuto;
        decideRing.touchEnable = !bAuto;
    }

    /// <summary>
    /// Reads UIToggle.current, so it is meant to be called from that toggle's change callback.
    /// </summary>
    public void OnToggleAuto()
    {
        m_bAutoPlay = UIToggle.current.value;
        decideRing.touchEnable = !m_bAutoPlay; 
    }

    /// <summary>
    /// A repeated speed is ignored. A new one eases the show time toward its value through
    /// m_playSpeed instead of jumping. The change is recorded at the current clock, and replays
    /// reach this method through onSpeed.
    /// </summary>
    public void OnChangeSpeed( SpeedMode speed )
    {
        if ( m_speedMode == speed ) {
            return;
        }

        m_speedMode = speed;

        m_playSpeed.changed = true;
        m_playSpeed.start = m_showTime;
        m_playSpeed.end = speed.ToFloat();
        m_playSpeed.time = 0.0f;

        if ( PlayInfo.recordData != null ) {
            PlayInfo.recordData.AddChangeSpeed( m_currentTime, m_speedMode );
        }

        if ( onChangeSpeed != null ) {
            onChangeSpeed( m_speedMode );
        }
    }

    public void OnChangeShowTime( float t )
    {
        OnChangeShowTime( t, false );
    }

    public void SetSpeedLock( string name, bool bLock )
    {
        playStatus.SetSpeedLock( name, bLock );
    }

    /// <summary>
    /// An instant change also cancels any transition already running, so Update cannot overwrite
    /// it.
    /// </summary>
    public void OnChangeShowTime( float t, bool instantly )
    {
        if ( instantly ) {
            m_showTime = t;
            m_playSpeed.changed = false;
        } else {
            m_playSpeed.changed = true;
            m_playSpeed.start = m_showTime;
            m_playSpeed.end = t;
            m_playSpeed.time = 0.0f;
        }
    }

    /// <summary>
    /// Only acts while audio is playing. It re-arms the start time and stops the clip, and the next
    /// Update restarts it at the position computed for the current clock.
    /// </summary>
    public void OnChangeSoundSync( float sync )
    {
        if ( m_audio.isPlaying ) {
            m_soundTime = m_noteTrack.mainSoundTime + NoteSettings.SoundSyncTime;
            m_audio.Stop();
            m_bSoundReady = true;
        }
    }

    public void OnChangePitch( float pitch )
    {
        if ( m_audio.clip != null ) {
            m_audio.pitch = Time.timeScale;
        }
    }

    public void OnToolChangeTimeScale( float timeScaleValue )
    {
    }

    /// <summary>
    /// Assigns the clip and, only if it is non-null, arms it. A track with no clip plays with a
    /// silent clock. Volume is reset because SoundFadeOut leaves it at 0.
    /// </summary>
    public void PlaySound()
    {
        m_audio.clip = m_noteTrack.mainSoundClip;

        if ( m_audio.clip != null ) {
            m_soundTime = m_noteTrack.mainSoundTime + NoteSettings.SoundSyncTime;
            m_bSoundReady = true;
        }
        m_audio.volume = 1;
    }

    /// <summary>
    /// Preview and tutorial fade out over 1 s; every other mode stops at once.
    /// </summary>
    public void StopSound()
    {
        if ( PlayInfo.isPreview || PlayInfo.gameMode == GameMode.TUTORIAL ) {
            StopSound( 1 );
        } else {
            StopSound( 0 );
        }
    }

    /// <summary>
    /// Fades only when the clip is playing and fadeTime is above 0; otherwise it stops immediately.
    /// In both cases the pending start is cancelled.
    /// </summary>
    public void StopSound( float fadeTime )
    {
        if ( m_audio.clip != null ) {
            if ( m_audio.isPlaying && fadeTime > 0 ) {
                StartCoroutine( SoundFadeOut( fadeTime ) );
            } else {
                m_audio.Stop();
            }
        }
        m_bSoundReady = false;
    }

    /// <summary>
    /// Lowers the volume linearly; with a fadeTime of 1, t = 0.25 gives 0.75. It ends early if the
    /// audio stops elsewhere.
    /// </summary>
    IEnumerator SoundFadeOut( float fadeTime )
    {
        float t = 0;
        while ( t < fadeTime && m_audio.isPlaying ) {
            t += Time.deltaTime;
            m_audio.volume = Mathf.Lerp( 1, 0, t / fadeTime );
            yield return null;
        }
        m_audio.Stop();
    }

    /// <summary>
    /// Pool factory: instantiates the prefab for the type and parents it under this transform with
    /// unit scale and no rotation, so pooled notes share this object's space.
    /// </summary>
    public UINote CreateNote( NoteType kind )
    {
        GameObject noteObject = null;
        switch ( kind ) {
        case NoteType.SHORT:
            noteObject = ShortNotePrefab;
            break;
        case NoteType.LONG:
            noteObject = LongNotePrefab;
            break;
        case NoteType.LINK:
            noteObject = LinkNotePrefab;
            break;
        case NoteType.LINKTAIL:
            noteObject = LinkTailNotePrefab;
            break;
        case NoteType.BOMB:
            noteObject = BombNotePrefab;
            break;
        }
        GameObject newNote = Instantiate( noteObject );
        Transform noteTransform = newNote.transform;
        noteTransform.parent = m_rootTransform;
        noteTransform.localScale = Vector3.one;
        noteTransform.localRotation = Quaternion.identity;
        return newNote.GetComponent<UINote>();
    }

    /// <summary>
    /// Hooks the replay callbacks into the score, touch effects and speed changes, then fires each
    /// action once the clock reaches its time. Several due actions fire in the same frame. When the
    /// next action is more than 3 s away it sleeps until about 2.8 s before it, so an action at 20
    /// s with the clock at 10 s waits 7.2 s, then polls every frame. The callbacks are cleared once
    /// all actions have fired.
    /// </summary>
    private IEnumerator UpdateReplay()
    {
        ReplayData replayData = PlayInfo.replayData;
        IReplayAction replay = replayData.iActions;

        replay.onFailed = () => { m_score.SetReplayFailed(); };
        replay.onTouch = ( NoteKeyType key ) => { decideRing.TouchEffect( key, NoteType.NONE ); };
        replay.onSpeed = ( SpeedMode speed ) => { OnChangeSpeed( speed ); };
        replay.onAddScore = ( int score ) => { m_score.AddNoteScore( score, 1 ); };
        replay.onScore = ( int score ) => { m_score.SetReplayScore( score ); };

        replay.First();
        while ( replay.Count > 0 ) {
            if ( m_currentTime >= replay.Time ) {
                replay.Fire();
            } else {
                if ( ( replay.Time - m_currentTime ) > 3 ) {
                    yield return new WaitForSeconds( ( replay.Time - m_currentTime ) - 2.8f );
                } else {
                    yield return null;
                }
            }
        }

        replay.onFailed = null;
        replay.onTouch = null;
        replay.onSpeed = null;
        replay.onAddScore = null;
        replay.onScore = null;
    }

    /// <summary>
    /// Records the failure and the result when recording. Missions defer the stop to Update, battle
    /// keeps playing, and every other mode pauses.
    /// </summary>
    private void OnPlayFailed( PlayScore score )
    {
        if ( PlayInfo.recordData != null ) {
            PlayInfo.recordData.AddFailed( m_currentTime );
            PlayInfo.recordData.AddResult( m_score );
        }

        if ( PlayInfo.gameMode == GameMode.MISSION ) {
            //  Mission Fail cannot be evaluated here.
            m_bMissionFailed = true;
        } else if ( PlayInfo.gameMode != GameMode.BATTLE ) {
            Pause();
        }
    }

    /// <summary>
    /// Stops before the result is recorded and the score is completed, so the clock, notes and
    /// audio are already cleared when PlayComplete runs.
    /// </summary>
    private void OnPlayComplete( bool bFinish )
    {
        Stop();

        if ( PlayInfo.recordData != null ) {
            PlayInfo.recordData.AddResult( m_score );
        }

        m_score.PlayComplete( bFinish );
    }

}
