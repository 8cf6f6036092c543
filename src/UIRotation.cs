/*
 * Rotates the object about its z axis by angle degrees in discrete steps, one step every duration
 * seconds.
 */
using UnityEngine;

[AddComponentMenu("MIDALIX/UIRotation")]
public class UIRotation : MonoBehaviour
{
    public float angle;
    public float duration;

    private float m_tickTime;
    private Transform m_trans;

    void Start()
    {
        m_trans = transform;
    }

    void Update()
    {
        m_tickTime += Time.deltaTime;
        if (m_tickTime >= duration)
        {
            m_trans.Rotate(0, 0, angle);
            // Keeps the overshoot so that steps stay on schedule; at most one step happens per
            // frame.
            m_tickTime -= duration;
        }
    }
}
