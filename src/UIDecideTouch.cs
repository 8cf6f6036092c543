/*
 * Handles one touch button of the ring. While touch is enabled, press, release and drag messages
 * become touch-down, touch-up, touch-out and move calls on the play scene's note manager for this
 * button's note key. With touch disabled, a press only shows the touch effect, and not even that
 * in replay mode. It also plays the ring effect and bursts particles when a note on this key is
 * judged.
 */
using UnityEngine;
using PriveRen;

public class UIDecideTouch : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Each effect array must hold at least this many particle systems, since Awake and
    /// PlayDecideEffect index slots 0 to 2.
    /// </summary>
    private const int EffectCount = 3;

    public NoteKeyType                  noteKey;                    //노트의 타입 값 자신인스턴스와 동일한지 체크
    public UIDecideTouchEffect          touchEffect;
    public ParticleSystem[]             shortEffect;                //체력날리기
    public ParticleSystem[]             longEffect;                 //얼음날리기
    public ParticleSystem[]             linkEffect;                 //노트(별)날리기

    private UINoteManager               m_noteMgr;
    private bool                        m_bCheckDrag;               //중복터치 체크
    #endregion

    #region Properties
    public bool touchEnable { get; set; }
    #endregion

    #region Method
    void Awake()
    {
        for (int i = 0; i < EffectCount; ++i)
        {
            shortEffect[i].GetComponent<Renderer>().sortingLayerName = "ScreenParticle";
            longEffect[i].GetComponent<Renderer>().sortingLayerName = "ScreenParticle";
            linkEffect[i].GetComponent<Renderer>().sortingLayerName = "ScreenParticle";
        }
    }

    void Start()
    {
        // UIPlaySceneManager.instance must already exist by the time this button starts.
        m_noteMgr = UIPlaySceneManager.instance.noteManager;
        m_bCheckDrag = true;
    }

    void OnPress(bool pressed)
    {
        if (touchEnable == true)
        {
            if (pressed)
            {
                m_noteMgr.OnTouchDown(noteKey);
                // Marks the button as held so a following OnDragOver doesn't send a second
                // touch-down; release or drag-out re-arms it.
                m_bCheckDrag = false;
            }
            else
            {
                m_noteMgr.OnTouchUp(noteKey);
                m_bCheckDrag = true;
            }
        }

        // 리플레이 이펙트 처리
        else if (pressed && PlayInfo.gameMode != GameMode.REPLAY)
        {
            PlayTouchEffect(NoteType.NONE);
        }
    }

    void OnDragOver()
    {
        // A finger sliding onto the button counts as a touch-down only when the button isn't
        // already held.
        if (touchEnable == true && m_bCheckDrag == true)
        {
            m_noteMgr.OnTouchDown(noteKey);
            m_bCheckDrag = false;
        }
    }

    void OnDragOut()
    {
        if (touchEnable == true)
        {
            m_noteMgr.OnTouchOut(noteKey);
            m_bCheckDrag = true;
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (touchEnable == true)
        {
            m_noteMgr.OnTouchMove(noteKey, delta);
        }
    }

    /// <summary>
    /// 터치 했을때 터치이팩트, 이동하는 이팩트 출력
    /// </summary>
    public void PlayTouchEffect(NoteType noteType)
    {
        touchEffect.Play(noteType);
    }

    /// <summary>
    /// 노트 판정 받은 애들을 띄우는 애들
    /// </summary>
    public void PlayDecideEffect(NoteType noteType)
    {
        // Each judged type fires 1, 1 and 2 particles on its three systems; NONE fires none.
        switch (noteType)
        {
            case NoteType.NONE :
                break;

            case NoteType.SHORT :
                shortEffect[0].Emit(1);
                shortEffect[1].Emit(1);
                shortEffect[2].Emit(2);
                break;

            case NoteType.LONG :
                longEffect[0].Emit(1);
                longEffect[1].Emit(1);
                longEffect[2].Emit(2);
                break;

            case NoteType.LINK :
                linkEffect[0].Emit(1);
                linkEffect[1].Emit(1);
                linkEffect[2].Emit(2);
                break;
        }
    }
    #endregion
}
