/*
 * Shows a rotating shield over the ring keys for a stone's duration. OnInit places each item at
 * its ring key position and collects every child SpriteRenderer. Each play then steps through
 * three states. Show scales up from scaleFrom to one over showDuration. Wait holds until
 * hideDuration before the end. Hide fades all sprites' alpha along hideAniCurve, then calls Stop.
 */
using System.Collections.Generic;
using UnityEngine;
using PriveRen;

public class UISkillFXShield : UISkillFXBase
{
    private enum State
    {
        None = 0,
        Show,
        Wait,
        Hide,
    }

    public float rotateAnglePerSec = 120f;

    public Vector3 scaleFrom;
    public float showDuration;
    public float hideDuration;
    public AnimationCurve hideAniCurve;

    public Transform[] itemTrans;
    public float rotateDuration;

    private List<SpriteRenderer> m_renderList = new List<SpriteRenderer>(12);
    private State m_state;
    private float m_time;
    private float m_hideTime;
    private float m_duration;
    private Transform m_transform;

    public override PrimaryAttribute primaryAttr {
        get {
            return PrimaryAttribute.Shiled;
        }
    }

    protected override void OnInit() {

        m_transform = transform;

        // Item i takes key position i. Without a ring instance, the items keep their authored
        // positions.
        if (UIDecideRing.Instance != null) {
            for (int i = 0; i < itemTrans.Length; ++i) {
                itemTrans[i].localPosition = UIDecideRing.Instance.GetKeyPos(i);
            }
        }

        // Passing true includes inactive children, so hidden sprites are faded and restored too.
        m_renderList.AddRange(gameObject.GetComponentsInChildren<SpriteRenderer>(true));
    }

    protected override void OnReset() {
        m_audio.Play();
    }

    protected override void OnPlay(Stone stone, int value) {
        m_state = State.Show;
        m_time = 0f;
        m_hideTime = 0f;
        m_duration = stone.duration;
        m_transform.localScale = scaleFrom;

        Color color;
        // Restores full alpha that an earlier Hide phase may have faded.
        for (int i = 0; i < m_renderList.Count; ++i) {
            color = m_renderList[i].color;
            if (color.a < 1f) {
                color.a = 1f;
                m_renderList[i].color = color;
            }
        }
    }

    protected override void OnUpdate() {
        m_time += Time.deltaTime;

        for (int i = 0; i < itemTrans.Length; ++i) {
            // A negative angle turns every item clockwise at rotateAnglePerSec degrees per second.
            itemTrans[i].Rotate(0f, 0f, -Time.deltaTime * rotateAnglePerSec);
        }

        switch (m_state)
        {
            case State.Show:
                if (m_time <= showDuration) {
                    m_transform.localScale = Vector3.Lerp(scaleFrom, Vector3.one, m_time / showDuration);
                } else {
                    m_transform.localScale = Vector3.one;
                    m_state = State.Wait;
                }

                break;

            case State.Wait:
                // For example, with duration 10, showDuration 0.3 and hideDuration 1, the shield
                // grows until 0.3 seconds, waits until 9 seconds, and fades from 9 to 10.
                if (m_time > m_duration - hideDuration) {
                    m_state = State.Hide;
                }
                break;

            case State.Hide:
                if (m_time < m_duration) {
                    // The hide timer starts in the first frame of Hide, so the curve is read from
                    // just above 0 toward 1.
                    m_hideTime += Time.deltaTime;
                    float alpha = hideAniCurve.Evaluate(m_hideTime / hideDuration);
                    Color color;
                    for (int i = 0; i < m_renderList.Count; ++i) {
                        color = m_renderList[i].color;
                        color.a = alpha;
                        m_renderList[i].color = color;
                    }
                } else {
                    Stop();
                }
                break;
        }

    }
}
