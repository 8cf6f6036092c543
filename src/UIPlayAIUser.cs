/*
 * Drives a versus slider that compares the local score with the second player's score during play.
 * Start wires both players' completion and failure callbacks. The note manager's init, play and
 * stop events reset the slider, start a once-per-second scoring coroutine, and end it. The
 * coroutine picks a target slider position from the score gap, and Update eases the slider toward
 * that target each frame. When the first player completes or either player fails, the other side's
 * result is captured and the scene manager's SetAiResult is called.
 */
using UnityEngine;
using System.Collections;
using PriveRen;

public class UIPlayAIUser : MonoBehaviour {
    public UIPlayAIUser1P   user1P;
    public UIPlayAIUser2P   user2P;

    public UIPlayBattleVS   battelVS;
    public AudioClip        failedSound;
    
    /// <summary>
    /// True while Update is still moving the slider toward m_target; it is cleared once the slider
    /// arrives.
    /// </summary>
    bool    m_bSliderUpdate = false;
    float   m_target;
    bool    m_playing       = false;

    private void Awake()
    {
    }

    void Start() {
        // 0.5 is the even position; lower values mean the second player leads and higher values
        // mean the first player leads.
        battelVS.value = 0.5F;
        user1P.onPlayComplete = OnPlayComplete1P;
        user1P.onPlayFailed   = OnPlayFailed1P;
        user2P.onPlayComplete = OnPlayComplete2P;
        user2P.onPlayFailed   = OnPlayFailed2P;
    }
	
    /// <summary>
    /// These subscriptions are matched in OnDisable, so a disabled object receives no note-manager
    /// events.
    /// </summary>
    void OnEnable()
    {
        UINoteManager.onInit += OnInit;
        UINoteManager.onPlay += OnPlay;
        UINoteManager.onStop += OnStop;
    }

    void OnDisable()
    {
        UINoteManager.onInit -= OnInit;
        UINoteManager.onPlay -= OnPlay;
        UINoteManager.onStop -= OnStop;
    }

    void Update () {
        if (m_bSliderUpdate)
        {
            if (battelVS.value < m_target)
            {
                // The slider moves one unit per second, so going from 0.5 to 1.0 takes half a
                // second; the snap below prevents overshoot.
                battelVS.value += Time.deltaTime;
                if (battelVS.value >= m_target)
                {
                    battelVS.value   = m_target;
                    m_bSliderUpdate  = false;
                }

            }
            else if (battelVS.value > m_target)
            {
                battelVS.value -= Time.deltaTime;
                if (battelVS.value <= m_target)
                {
                    battelVS.value      = m_target;
                    m_bSliderUpdate     = false;
                }

            } else
            {
                // The slider is already at the target, so movement stops.
                m_bSliderUpdate = false;
            }
        }
    }

    void OnInit()
    {
        m_target            = 0.5f;
        battelVS.value      = 0.5f;
        m_bSliderUpdate     = false;
        m_playing           = false;
    }
    
    void OnPlay()
    {
        m_playing = true;
        // Each OnPlay starts a new coroutine, which exits at its next one-second check after
        // OnStop clears m_playing.
        StartCoroutine(UpdateScore());
    }

    void OnStop()
    {
        m_playing = false;
    }

    void OnPlayComplete1P()
    {
        user2P.UpdateResult();

        if (UIPlaySceneManager.instance != null)
            UIPlaySceneManager.instance.SetAiResult();
    }

    void OnPlayComplete2P()
    {
    }

    void OnPlayFailed1P()
    {
        NGUITools.PlaySound(failedSound);

        user2P.UpdateResult();

        if (UIPlaySceneManager.instance != null)
            UIPlaySceneManager.instance.SetAiResult();
    }

    void OnPlayFailed2P()
    {
        NGUITools.PlaySound(failedSound);

        user1P.UpdateResult();

        if (UIPlaySceneManager.instance != null)
            UIPlaySceneManager.instance.SetAiResult();
    }

    IEnumerator UpdateScore()
    {
        var waitOneSec = new WaitForSeconds(1.0f);
        var playScore  = UIPlaySceneManager.instance.noteManager.playScore;

        var noteScore   = (float)playScore.GetDecideScore(NoteDecision.GREAT);
        // A gap of this size pins the slider to one end: a GREAT hit's score times a tenth of the
        // note count, e.g. 100 per GREAT and 300 notes gives 3000.
        var scoreLength = noteScore * (PlayInfo.curMusic.noteTrack.noteCount * 0.1f);

        while(m_playing){
            var score = playScore.nScore;
            float diff  = Mathf.Abs(score - user2P.Score);

            // Clamping keeps the Lerp fraction at or below 1.
            if(diff > scoreLength) diff = scoreLength;

            if(score <= user2P.Score)
            {
                // Ties and deficits move the slider left; e.g. trailing by 1500 with a scoreLength
                // of 3000 gives 0.25.
                m_target = Mathf.Lerp(0.5f, 0.0f, diff / scoreLength);
            }
            else
            {
                m_target = Mathf.Lerp(0.5f, 1.0f, diff / scoreLength);
            }

            // This only starts movement; Update clears the flag once the slider reaches the
            // target.
            if(!m_bSliderUpdate && battelVS.value != m_target)
            {
                m_bSliderUpdate = true;
            }

            yield return waitOneSec;
        }
    }
}
