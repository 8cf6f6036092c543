/*
 * Holds the ring of six touch buttons used during play: it records each button's position per note
 * key, forwards touch and judgment effects to the matching button, exposes the judgment distances
 * as the z of four marker transforms, and pulses the beat sprites' alpha. Note-manager events
 * drive the pulse: onBeat restarts the fade timer, onPlay and onStop reset it, and Update advances
 * it only while notes are playing. A static Instance lets other code reach the active ring, and
 * context-menu methods lay out the buttons and markers in the editor.
 */
using UnityEngine;
using PriveRen;
using System;

public class UIDecideRing : MonoBehaviour {
    #region Struct

    /// <summary>
    /// A judgment marker: ExecutePosition places trans along the note path using ratio, and its z
    /// is later read as the judgment distance.
    /// </summary>
    [Serializable]
    public class DecideRatio
    {
        public Transform trans;
        public float ratio;
    }

    [Serializable]
    public class DecideDistance
    {
        public DecideRatio great;
        public DecideRatio cool;
        public DecideRatio good;
        public DecideRatio bad;
        /// <summary>
        /// Maps each marker's ratio to the Lerp fraction between the start point and a button.
        /// </summary>
        public AnimationCurve noteCurve;
    }
    #endregion

    #region Variables
    public UINoteManager noteManager;                               //노트매니저
    public Transform startObject;                                   //노트가 시작하는 위치
    public UIDecideTouch[] decideTouches;                           //터치 버튼 6개

    public DecideDistance decideDistance;                           //노트 터치판정 거리 값
    public float noteDistance = 300;                                //시작 노트 인스턴스 위치에서 버튼 까지의 거리
    public float noteHeight = 100;                                  //라인별 높의 위치 차이
    public AnimationCurve effectCurve = new AnimationCurve(
        new Keyframe(0.0f, 0.0f, 0.0f, 1.0f),
        new Keyframe(1.0f, 1.0f, 1.0f, 0.0f));                      //텍스처를 키우는 애니메이션

    public SpriteRenderer[] beatEffect;                             //비트 이펙트
    public AnimationCurve beatCurve = new AnimationCurve(
        new Keyframe(0.0f, 0.0f, 0.0f, 1.0f),
        new Keyframe(1.0f, 1.0f, 1.0f, 0.0f));                      //비트 강도 애니메이션
    public float beatFrom = 0.1f;                                   //비트 이펙트 시작 투명도
    public float beatTo = 0.7f;                                     //비트 이펙트 끝 투명도
    public float beatDuration = 0.2f;                               //비트 이펙트 시간

    private static UIDecideRing s_instance = null;                  //시스템에서 접근하기 위한 싱글톤
    
    /// <summary>
    /// Time since the last beat; held at beatDuration or above when no pulse should run.
    /// </summary>
    private float m_curTime;                                        //비트 이펙트 계산시 시간
    private Color m_color = Color.white;                            //비트 이펙트 색
    #endregion

    #region Properties
    public Vector3 startPosition
    {
        get { return startObject.localPosition; }
    }

    public bool touchEnable
    {
        set
        {
            for (int i = 0; i < decideTouches.Length; i++)
            {
                decideTouches[i].touchEnable = value;
            }
        }
    }

    /// <summary>
    /// index is the 0-based array index, one less than the NoteKeyType value.
    /// </summary>
    public Vector3 GetKeyPos(int index)
    {
        return decideTouches[index].transform.localPosition;
    }

    public float distanceGreat
    {
        // Each distance is the local z of its marker, so it depends on the markers having been
        // placed, for example by ExecutePosition.
        get { return decideDistance.great.trans.localPosition.z; }
    }

    public float distanceCool
    {
        get { return decideDistance.cool.trans.localPosition.z; }
    }

    public float distanceGood
    {
        get { return decideDistance.good.trans.localPosition.z; }
    }

    public float distanceBad
    {
        get { return decideDistance.bad.trans.localPosition.z; }
    }

    public static UIDecideRing Instance
    {
        get { return s_instance; }
    }
    #endregion

    #region Method
    void Awake()
    {
        for (int i = 0; i < decideTouches.Length; i++)
        {
            // Note keys are 1-based: array slot 0 registers key 1, and TouchEffect and
            // DecideEffect subtract 1 to map back.
            NoteKeyType noteKey = (NoteKeyType)(i + 1);
            noteKey.SetPosition(decideTouches[i].transform.localPosition);
        }

        s_instance = this;
    }

    void OnEnable()
    {
        // The note manager's events are static, so they are removed in OnDisable; otherwise a
        // disabled or destroyed ring would keep receiving them.
        UINoteManager.onBeat += OnBeat;
        UINoteManager.onPlay += OnBeatInit;
        UINoteManager.onStop += OnBeatInit;

        m_color.a = beatFrom;
        for (int i = 0; i < beatEffect.Length; i++)
            beatEffect[i].color = m_color;
    }

    void OnDisable()
    {
        UINoteManager.onBeat -= OnBeat;
        UINoteManager.onPlay -= OnBeatInit;
        UINoteManager.onStop -= OnBeatInit;
    }

    void Update()
    {
        // m_curTime / beatDuration runs from 0 toward 1, so alpha follows beatCurve from beatFrom
        // to beatTo; with the defaults, halfway through a 0.2 s pulse alpha is Lerp(0.1, 0.7,
        // curve(0.5)). The last step can evaluate the curve slightly past 1.
        if (noteManager.isPlaying == true && m_curTime < beatDuration)
        {
            m_curTime += Time.deltaTime;
            m_color.a = Mathf.Lerp(beatFrom, beatTo, beatCurve.Evaluate(m_curTime / beatDuration));

            for (int i = 0; i < beatEffect.Length; i++)
                beatEffect[i].color = m_color;
        }
    }

    void OnDestroy()
    {
        // Cleared only if it still points here, so destroying an old ring doesn't null out a newer
        // one.
        if (s_instance == this)
            s_instance = null;
    }



    void OnBeatInit()
    {
        m_color.a = beatFrom;

        for (int i = 0; i < beatEffect.Length; i++)
            beatEffect[i].color = m_color;

        // Setting the timer to the full duration stops Update from animating until the next
        // onBeat.
        m_curTime = beatDuration;
    }

    void OnBeat()
    {
        m_curTime = 0;
    }

    public void TouchEffect(NoteKeyType noteKey, NoteType noteType)
    {
        decideTouches[(int)noteKey - 1].PlayTouchEffect(noteType);
    }

    public void DecideEffect(NoteKeyType noteKey, NoteType noteType)
    {
        decideTouches[(int)noteKey - 1].PlayDecideEffect(noteType);
    }
    #endregion

    #region CONTEXT_MENU
    /// <summary>
    /// 원형으로 버튼 배치
    /// </summary>
    [ContextMenu("Execute Circle")]
    public void RepositionCircle()
    {
        float h = noteHeight;
        // Places the buttons on a circle of radius noteDistance; with the defaults 300 and 100, w
        // = sqrt(90000 - 10000) ≈ 282.8. A noteHeight larger than noteDistance makes w NaN.
        float w = Mathf.Sqrt(noteDistance * noteDistance - h * h);

        // Order is lower left, left, upper left, upper right, right, lower right, matching keys 1
        // to 6.
        decideTouches[0].transform.localPosition = new Vector3(-w, -h);
        decideTouches[1].transform.localPosition = new Vector3(-noteDistance, 0);
        decideTouches[2].transform.localPosition = new Vector3(-w, h);
        decideTouches[3].transform.localPosition = new Vector3(w, h);
        decideTouches[4].transform.localPosition = new Vector3(noteDistance, 0);
        decideTouches[5].transform.localPosition = new Vector3(w, -h);

        var pos = startObject.localPosition;
        // Only the start's x and y shift the ring, so the buttons stay at z 0.
        pos.z = 0;

        for (int i = 0; i < decideTouches.Length; i++)
        {
            NoteKeyType noteKey = (NoteKeyType)(i + 1);
            decideTouches[i].transform.localPosition += pos;
            // Re-registers the moved positions so NoteKeyType matches the new layout.
            noteKey.SetPosition(decideTouches[i].transform.localPosition);
        }
    }

    /// <summary>
    /// 타원형으로 버튼 배치
    /// </summary>
    [ContextMenu("Execute Oval")]
    public void RepositionOval()
    {
        // h is read from button 2's current height above the start before that button is moved, so
        // the result depends on the existing layout; an h larger than noteDistance makes w NaN.
        float h = decideTouches[2].transform.localPosition.y - startObject.localPosition.y;
        float w = Mathf.Sqrt(noteDistance * noteDistance - h * h);

        decideTouches[0].transform.localPosition = new Vector3(-w, -h, 0.0f);
        decideTouches[1].transform.localPosition = new Vector3(-noteDistance, 0, 0.0f);
        decideTouches[2].transform.localPosition = new Vector3(-w, h, 0.0f);
        decideTouches[3].transform.localPosition = new Vector3(w, h, 0.0f);
        decideTouches[4].transform.localPosition = new Vector3(noteDistance, 0, 0.0f);
        decideTouches[5].transform.localPosition = new Vector3(w, -h, 0.0f);

        var pos = startObject.localPosition;
        pos.z = 0;

        for (int i = 0; i < decideTouches.Length; i++)
        {
            NoteKeyType noteKey = (NoteKeyType)(i + 1);
            decideTouches[i].transform.localPosition += pos;
            noteKey.SetPosition(decideTouches[i].transform.localPosition);
        }
    }

    /// <summary>
    /// 노트 터치 판정을 위한 위치 설정
    /// </summary>
    [ContextMenu("Execute Decide Position")]
    public void ExecutePosition()
    {
        // Each marker lies on the line from the start to button 1 (the left button), at the
        // fraction noteCurve gives for its ratio; for example, start z 100, button z 0 and a curve
        // value of 0.8 put the marker at z 20.
        decideDistance.great.trans.localPosition = Vector3.Lerp(
            startObject.localPosition, decideTouches[1].transform.localPosition, decideDistance.noteCurve.Evaluate(decideDistance.great.ratio));
        decideDistance.cool.trans.localPosition = Vector3.Lerp(
            startObject.localPosition, decideTouches[1].transform.localPosition, decideDistance.noteCurve.Evaluate(decideDistance.cool.ratio));
        decideDistance.good.trans.localPosition = Vector3.Lerp(
            startObject.localPosition, decideTouches[1].transform.localPosition, decideDistance.noteCurve.Evaluate(decideDistance.good.ratio));
        decideDistance.bad.trans.localPosition = Vector3.Lerp(
            startObject.localPosition, decideTouches[1].transform.localPosition, decideDistance.noteCurve.Evaluate(decideDistance.bad.ratio));
    }
    #endregion

}
