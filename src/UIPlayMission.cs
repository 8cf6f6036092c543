/*
 * Shows a progress panel for each condition of the current mission and checks those conditions
 * during play. Start runs InitMission only in mission mode. InitMission enables the panels for the
 * mission's conditions and subscribes a handler for each condition to PlayScore events; other
 * modes deactivate the object instead. OnPlay resets the panels when play begins after a stop. The
 * handlers then update fill amounts and warnings and call SetFail on the play score when a
 * condition is broken. OnNoteEnd marks the end-of-play conditions complete after the last music
 * step succeeds.
 */
using UnityEngine;
using PriveRen;

public class UIPlayMission : MonoBehaviour
{
    /// <summary>
    /// One condition's panel: a fill bar, optional target and ratio numbers, a complete mark and an
    /// optional warning object. target holds the threshold the handlers compare against, separate
    /// from targetValue, which only sets the displayed number.
    /// </summary>
    [System.Serializable]
    public class MissionInfo
    {
        public GameObject gameObject;
        [SerializeField]
        private GameObject warningObject;
        [SerializeField]
        private SpriteRenderer completeRenderer;
        [SerializeField]
        private SpriteFilled spriteFilled;
        [SerializeField]
        private UISpriteNumberText numTarget;
        [SerializeField]
        private UISpriteNumberText numRatio;

        private bool m_isWaring = false;
        private bool m_isComplete = false;
        private bool m_isEnalbed = false;

        /// <summary>
        /// Last ratio shown on the number; it starts at -1 so the first fill between 0 and 1 always
        /// updates the number.
        /// </summary>
        private float m_rate = -1f;

        /// <summary>
        /// Showing or hiding a panel also hides its warning object, while m_isWaring keeps its
        /// value.
        /// </summary>
        public bool enabled 
        {
            get{ return m_isEnalbed;}
            set
            {
                m_isEnalbed = value;

                gameObject.SetActive(value);

                if(warningObject != null)
                {
                    warningObject.SetActive(false);
                }
            }
        }

        public int targetValue { set 
            { 
                if(numTarget != null)
                {
                    numTarget.value = value;
                }
            } 
        }
        public int target { get; set; }

        public bool complete 
        { 
            get { return m_isComplete; }
            set
            {
                m_isComplete = value;
                completeRenderer.GetComponent<Renderer>().enabled = value;
            }
        }

        public float fillAmount 
        { 
            get { return spriteFilled.fillAmount; }
            set
            {
                spriteFilled.fillAmount = value;

                if(numRatio != null)
                {
                    // The percentage number changes only when the fill moves by at least 0.01 or
                    // reaches full; for example, 0.504 followed by 0.508 keeps showing 50.
                    if (value >= 1f || Mathf.Abs(m_rate - value) >= 0.01f)
                    {
                        m_rate = value;
                        numRatio.value = (int)(100f * value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the bar and shows count directly instead of a percentage, bypassing the threshold
        /// in fillAmount and leaving m_rate as it was.
        /// </summary>
        public void SetRatio(float amount, int count)
        {
            spriteFilled.fillAmount = amount;

            if(numRatio != null)
            {
                numRatio.value = count;
            }
        }

        public bool warning 
        { 
            get { return m_isWaring; }
            set
            {
                // The warning object is toggled only on a real change.
                if(m_isWaring != value)
                {
                    m_isWaring = value;

                    if(warningObject != null) warningObject.SetActive (value);
                }
            }
        }
    }

    public MissionInfo Score;
    public MissionInfo MaxCombo;
    public MissionInfo AllCombo;
    public MissionInfo Speed;
    public MissionInfo MissCount;
    public MissionInfo Health;
    public MissionInfo Survival;
    public MissionInfo JustGreat;
    public UIGrid itemGrid;

    public UIPlayMissionNpc missionNpcSkill;
    public AudioClip completeSound;

    private bool m_playing;
    private Mission m_mission;

    private PlayScore m_playScore;

    //================================================

    void Awake()
    {
        Score.enabled = false;
        MaxCombo.enabled = false;
        AllCombo.enabled = false;
        Speed.enabled = false;
        MissCount.enabled = false;
        Health.enabled = false;
        Survival.enabled = false;
        JustGreat.enabled = false;
    }

	void Start ()
    {
        if (PlayInfo.gameMode == GameMode.MISSION)
        {
            InitMission(PlayInfo.mission);
        }
        else
        {
            gameObject.SetActive(false);
        }
	}

    /// <summary>
    /// Play, stop and note-end events follow the enabled state, while condition handlers stay
    /// subscribed until OnDestroy.
    /// </summary>
    void OnEnable()
    {
        UINoteManager.onPlay += OnPlay;
        UINoteManager.onStop += OnStop;
        PlayScore.onNoteEndEvent += OnNoteEnd;
    }

    void OnDisable()
    {
        UINoteManager.onPlay -= OnPlay;
        UINoteManager.onStop -= OnStop;
        PlayScore.onNoteEndEvent -= OnNoteEnd;
    }

    void OnDestroy()
    {
        PlayScore.onScoreEvent -= OnScore;
        PlayScore.onMissEvent -= OnMissAllCombo;
        PlayScore.onMissEvent -= OnMissCount;
        PlayScore.onHPEvent -= OnKeepHealth;
        PlayScore.onComboEvent -= OnCombo;
        PlayScore.onHPEvent -= OnSurvivalHealth;
        PlayScore.onHPEvent -= OnJustGreatHealth;
        PlayScore.onComboEvent -= OnComboAllCombo;
        // Replaces the JustGreatDecide function that InitMission may have set with null.
        UINote.SetDecisionFunc(null);
    }

    //================================================

    void OnPlay()
    {
        // The play score is fetched on every play because the handlers read nMiss from it and call
        // SetFail on it.
        m_playScore = UIPlaySceneManager.instance.noteManager.playScore;

        // m_playing stays true until OnStop, so repeated play events reset the panels only once.
        if(!m_playing)
        {
            m_playing = true;
            ResetMission();

            if(PlayInfo.mission.HasCondition(Mission.Condition.Npc))
            {
                missionNpcSkill.gameObject.SetActive(true);
                missionNpcSkill.Play(m_mission);
            }
        }
    }

    void OnStop()
    {
        m_playing = false;
        missionNpcSkill.Stop();
    }

    void OnNoteEnd()
    {
        // The completion sound plays when the last condition in this loop that assigns isComplete
        // sets it true. Score and MaxCombo are skipped because OnScore and OnCombo complete them
        // during play.
        if (PlayInfo.curMusicStep == PlayInfo.lastMusicStep &&
            m_playScore.success)
        {
            bool isComplete = false;

            for(var conditions = m_mission.Conditions; conditions.MoveNext(); )
            {
                var cond = conditions.Current;
                switch (cond.Key)
                {
                    case Mission.Condition.Score:
                        break;
                        
                    case Mission.Condition.MaxCombo:
                        break;
                        
                    case Mission.Condition.AllCombo:
                        // AllCombo needs zero misses, and MissCount passes at or under its target:
                        // a target of 3 with 3 misses completes.
                        AllCombo.complete = m_playScore.nMiss == 0;
                        isComplete = AllCombo.complete;
                        break;
                        
                    case Mission.Condition.MissCount:
                        MissCount.complete = m_playScore.nMiss <= MissCount.target;
                        isComplete = MissCount.complete;
                        break;

                    // Speed, Health, JustGreat and Npc are marked complete whenever a successful
                    // last step reaches here.
                    case Mission.Condition.Speed:
                        isComplete = true;
                        Speed.complete = true;
                        break;

                    case Mission.Condition.Health:
                        isComplete = true;
                        Health.complete = true;
                        break;

                    case Mission.Condition.JustGreat:
                        isComplete = true;
                        JustGreat.complete = true;
                        break;

                    case Mission.Condition.Npc:
                        isComplete = true;
                        Survival.complete = true;
                        break;
                }
            }

            if (isComplete)
            {
                NGUITools.PlaySound(completeSound);
            }
        }
    }

    /// <summary>
    /// The fill tracks score as a fraction of the target, so a target of 50000 with a score of
    /// 20000 fills 0.4. Once the target is reached, later scores are ignored and the sound plays
    /// only once.
    /// </summary>
    void OnScore(int score)
    {
        if(!Score.complete)
        {
            if(score >= Score.target)
            {
                Score.fillAmount = 1;
                Score.complete = true;
                NGUITools.PlaySound(completeSound);
            }
            else
            {
                Score.fillAmount = (float)score / Score.target;
            }
        }
    }

    void OnCombo(int combo)
    {
        if (!MaxCombo.complete)
        {
            if (combo >= MaxCombo.target)
            {
                MaxCombo.fillAmount = 1;
                MaxCombo.complete = true;
                NGUITools.PlaySound(completeSound);
            }
            else
            {
                MaxCombo.fillAmount = (float)combo / MaxCombo.target;
            }
        }
    }

    /// <summary>
    /// The fill is the current combo over the summed maxCombo of the mission notes: 300 of 1200
    /// fills 0.25.
    /// </summary>
    void OnComboAllCombo(int combo)
    {
        AllCombo.fillAmount = (float)combo / AllCombo.target;
    }

    /// <summary>
    /// Any miss during play fails an AllCombo mission.
    /// </summary>
    void OnMissAllCombo()
    {
        if(m_playing)
        {
            m_playScore.SetFail();
        }
    }

    /// <summary>
    /// Going over the target empties the bar and fails the play. Otherwise the bar drains in target
    /// + 1 steps: a target of 4 with 2 misses fills 1 - 2/5 = 0.6. The number shows the miss count
    /// rather than a percentage.
    /// </summary>
    void OnMissCount()
    {
        if (m_playScore.nMiss > MissCount.target)
        {
            MissCount.SetRatio(0f, m_playScore.nMiss);
            if (m_playing)
            {
                m_playScore.SetFail();
            }
        }
        else
        {
            MissCount.SetRatio(1f - (float)m_playScore.nMiss / (MissCount.target + 1), m_playScore.nMiss);
            if (m_playing)
            {
                // The warning appears once the remaining fill drops below 0.2.
                if (MissCount.fillAmount < 0.2f)
                {
                    if (!MissCount.warning) MissCount.warning = true;
                }
                else
                {
                    if (MissCount.warning) MissCount.warning = false;
                }
            }
        }
    }

    /// <summary>
    /// Health.target is a percentage floor. The bar maps that floor to 0 and full HP to 1, so a
    /// target of 30 with a value of 0.65 fills (0.65 - 0.3) / 0.7 = 0.5 and shows 65. Falling below
    /// the floor fails the play, and HP below 0.2 shows the warning.
    /// </summary>
    void OnKeepHealth(float value, float cur, float max)
    {
        float minRate = 0.01f * Health.target;

        Health.SetRatio((value - minRate) / (1f - minRate), (int)(value * 100));
        if(m_playing)
        {
            if(value < minRate)
            {
                m_playScore.SetFail();
            }
            else if(value < 0.2f)
            {
                if (!Health.warning) Health.warning = true;
            }
            else
            {
                if (Health.warning) Health.warning = false;
            }
        }
    }
    
    void OnJustGreatHealth(float value, float cur, float max)
    {
        // The bar follows the HP fraction directly and warns below 0.2; OnSurvivalHealth does the
        // same for the Npc panel.
        JustGreat.fillAmount = value;
        if (m_playing)
        {
            if (JustGreat.fillAmount < 0.2f)
            {
                if (!JustGreat.warning) JustGreat.warning = true;
            }
            else
            {
                if (JustGreat.warning) JustGreat.warning = false;
            }
        }
    }

    /// <summary>
    /// Passed to UINote.SetDecisionFunc in JustGreat missions: GREAT and NONE pass through, and
    /// every other judgement becomes MISS.
    /// </summary>
    NoteDecision JustGreatDecide(NoteDecision decide)
    {
        if(decide == NoteDecision.GREAT || decide == NoteDecision.NONE) return decide;
        return NoteDecision.MISS;
    }

    void OnSurvivalHealth(float value, float cur, float max)
    {
        Survival.fillAmount = value;
        if (m_playing)
        {
            if (Survival.fillAmount < 0.2f)
            {
                if (!Survival.warning) Survival.warning = true;
            }
            else
            {
                if (Survival.warning) Survival.warning = false;
            }
        }
    }

    //================================================

    private void ResetMission()
    {
        // Returns each of the mission's condition panels to its starting state: bars that count up
        // start empty, and bars that drain start full.
        for(var conditions = m_mission.Conditions; conditions.MoveNext(); )
        {
            var cond = conditions.Current;
            switch(cond.Key)
            {
                case Mission.Condition.Score :
                    Score.fillAmount = 0;
                    Score.complete = false;
                    break;

                case Mission.Condition.MaxCombo :
                    MaxCombo.fillAmount = 0;
                    MaxCombo.complete = false;
                    break;

                case Mission.Condition.AllCombo :
                    AllCombo.fillAmount = 0;
                    AllCombo.complete = false;
                    break;

                case Mission.Condition.MissCount :
                    MissCount.SetRatio(1f, 0);
                    MissCount.complete = false;
                    MissCount.warning = false;
                    break;

                case Mission.Condition.Speed :
                    Speed.fillAmount = 0;
                    Speed.complete = false;
                    break;

                case Mission.Condition.Health :
                    Health.fillAmount = 1f;
                    Health.complete = false;
                    Health.warning = false;
                    break;

                case Mission.Condition.JustGreat :
                    JustGreat.fillAmount = 1;
                    JustGreat.complete = false;
                    JustGreat.warning = false;
                    break;

                case Mission.Condition.Npc :
                    Survival.fillAmount = 1f;
                    Survival.complete = false;
                    Survival.warning = false;
                    missionNpcSkill.ResetSkill();
                    break;
            }
        }
    }

    /// <summary>
    /// Runs once from Start. The targets stored here last for the scene, while ResetMission resets
    /// only fills and flags on each play.
    /// </summary>
    private void InitMission(Mission mission)
    {
        m_mission = PlayInfo.mission;

        for (var conditions = m_mission.Conditions; conditions.MoveNext(); )
        {
            var cond = conditions.Current;
            switch (cond.Key)
            {
                case Mission.Condition.Score:
                    Score.targetValue = cond.Value;
                    Score.fillAmount = 0;
                    Score.target = cond.Value;
                    Score.enabled = true;
                    // Each condition subscribes only the handlers it needs, and OnDestroy removes
                    // all of them.
                    PlayScore.onScoreEvent += OnScore;
                    break;

                case Mission.Condition.MaxCombo:
                    MaxCombo.targetValue = cond.Value;
                    MaxCombo.fillAmount = 0;
                    MaxCombo.target = cond.Value;
                    MaxCombo.enabled = true;
                    PlayScore.onComboEvent += OnCombo;
                    break;

                case Mission.Condition.AllCombo:
                    // The all-combo target is the sum of maxCombo over each entry from
                    // GetMusicNote: entries of 400 and 600 give 1000.
                    int iTotalCombo = 0;
                    var notes = m_mission.GetMusicNote();
                    for(int i = 0; i < notes.Count; i++) 
                    {
                        iTotalCombo += notes[i].note.maxCombo;
                    }

                    AllCombo.targetValue = iTotalCombo;
                    AllCombo.fillAmount = 0;
                    AllCombo.target = iTotalCombo;
                    AllCombo.enabled = true;
                    PlayScore.onMissEvent += OnMissAllCombo;
                    PlayScore.onComboEvent += OnComboAllCombo;
                    break;

                case Mission.Condition.MissCount:
                    MissCount.targetValue = cond.Value;
                    MissCount.SetRatio(1f, 0);
                    MissCount.target = cond.Value;
                    MissCount.enabled = true;
                    PlayScore.onMissEvent += OnMissCount;
                    break;

                // Speed only shows a full bar, and no handler updates it.
                case Mission.Condition.Speed:
                    Speed.fillAmount = 1f;
                    Speed.enabled = true;
                    break;

                case Mission.Condition.Health:
                    Health.targetValue = cond.Value;
                    Health.fillAmount = 1f;
                    Health.target = cond.Value;
                    Health.enabled = true;
                    PlayScore.onHPEvent += OnKeepHealth;
                    break;

                case Mission.Condition.JustGreat:
                    JustGreat.fillAmount = 1;
                    JustGreat.enabled = true;
                    // Swaps in JustGreatDecide, so any judgement below GREAT counts as a miss.
                    UINote.SetDecisionFunc(JustGreatDecide);
                    PlayScore.onHPEvent += OnJustGreatHealth;
                    break;

                case Mission.Condition.Npc:
                    Survival.fillAmount = 1f;
                    Survival.enabled = true;
                    missionNpcSkill.ResetSkill();
                    PlayScore.onHPEvent += OnSurvivalHealth;
                    break;
            }
        }

        // The grid is repositioned after the panels for this mission have been activated.
        itemGrid.Reposition();
    }
}
