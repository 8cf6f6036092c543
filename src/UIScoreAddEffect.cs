/*
 * Floats score numbers upward from a fixed set of slots. OnAddScore fills the next slot in turn
 * and enables this component. Update moves each active slot from `from` to `to` while fading alpha
 * from 1 to 0 over duration, then hides it. Once no slot is active, the component disables itself
 * so Update stops.
 */
using System;
using PriveRen;
using UnityEngine;

public class UIScoreAddEffect : MonoBehaviour {
    [Serializable]
    public class ScoreEmit {
        public UISpriteNumberText spriteText;
        public GameObject gameObject;
        public Transform transform;

        public bool enabled {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        public float curTime { get; set; }
        public float alpha {
            set {
                spriteText.alpha = value;
            }
        }
        public int value {
            get { return spriteText.value; }
            set { spriteText.value = value; }
        }
    }

    public ScoreEmit[] scoreEmits;
    public Vector3 from = Vector3.zero;
    public Vector3 to = new Vector3(0f, 32f, 0f);
    public float duration = 0.5f;

    bool m_bActived;
    float m_lastTime;
    float m_ratio;

    /// <summary>
    /// Next slot to fill; wraps to 0 after the last.
    /// </summary>
    int m_iCurEmit;

    // Update is called once per frame
    void Update() {
        m_bActived = false;
        for (int i = 0; i < scoreEmits.Length; ++i) {
            ScoreEmit emit = scoreEmits[i];
            if (emit.enabled) {
                // E.g. with duration 0.5, curTime 0.25 puts the number halfway up at alpha 0.5.
                if (emit.curTime <= duration) {
                    float ratio = scoreEmits[i].curTime / duration;
					emit.transform.localPosition = Vector3.Lerp(from, to, ratio);
                    emit.alpha = Mathf.Lerp(1f, 0f, ratio);
                    emit.curTime += Time.deltaTime;
                }
                else {
                    emit.enabled = false;
                }
                m_bActived = true;
            }
        }

        // No slot was active this frame, so the state resets and Update stops until OnAddScore
        // enables it again.
        if (!m_bActived) {
            m_lastTime = 0f;
            m_iCurEmit = 0;
            enabled = false;
        }
    }

    public void Init() {
        for (int i = 0; i < scoreEmits.Length; ++i) {
            scoreEmits[i].enabled = false;
        }
        m_lastTime = 0f;
        m_iCurEmit = 0;
        enabled = false;
    }

    public void OnAddScore(int score) {
        // At most one score is accepted per 0.05 seconds; calls in between are dropped.
        if (Time.time - m_lastTime < 0.05f) {
            return;
        }

        ScoreEmit emit = scoreEmits[m_iCurEmit];
        emit.curTime = 0f;
        emit.enabled = true;
        emit.value = score;

        ++m_iCurEmit;
        // With 3 slots the order is 0, 1, 2, 0, reusing the oldest slot even if it is still
        // animating.
        if (m_iCurEmit >= scoreEmits.Length) {
            m_iCurEmit = 0;
        }

        if (!enabled) {
            enabled = true;
        }

        m_lastTime = Time.time;
   }
}
