/*
 * Flies a looping particle effect from one point to another and switches itself off once the
 * particles finish. Play forces the system to loop and starts the timer at -0.5. Update then moves
 * the object, turns looping off on arrival, and deactivates the object when the system stops
 * playing.
 */
using UnityEngine;

public class UIPassiveFX : MonoBehaviour 
{
    public ParticleSystem target;
    Transform m_trans;
    Vector3 m_from;
    Vector3 m_to;
    float m_time;
    float m_duration;

    void Awake()
    {
        m_trans = transform;
    }

	void Update () 
    {
        m_time += Time.deltaTime;
        if (m_time < m_duration)
        {
            // Vector3.Lerp clamps t, so while m_time is still negative the object holds at m_from.
            // Example: with a duration of 1, it waits 0.5s and arrives 1.5s after Play.
            m_trans.position = Vector3.Lerp(m_from, m_to, m_time / m_duration);
        }
        else
        {
            // Turning looping off lets the system finish its current cycle instead of stopping
            // abruptly; the object hides only after isPlaying goes false.
            if(target.main.loop)
            {
                var mainTargetModule = target.main;
                mainTargetModule.loop = false;
            }            
            if(!target.isPlaying)
            {
                gameObject.SetActive(false);
            }
        }
	}

    public void Play(Vector3 from, Vector3 to, float duration)
    {
        // Play can run on an inactive object before Awake has cached the transform.
        if (m_trans == null)
            m_trans = transform;

        var temp = target.main;
        temp.loop = true;
        m_trans.position = from;
        m_from = from;
        m_to = to;
        m_time = -0.5f;
        m_duration = duration;

        gameObject.SetActive(true);
    }
}
