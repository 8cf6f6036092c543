/*
 * Wraps a particle system drawn in the "ScreenParticle" sorting layer and scaled up 100× in x and
 * y at Awake.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class UIScreenParticleLayer : MonoBehaviour
{
    private const string sortingLayerName = "ScreenParticle";

    private static Vector3 particleScale = new Vector3(100, 100, 1);

    public int sortingOrder;
    public int emitCount;

    private ParticleSystem m_ps;
    /// <summary>
    /// Records whether the system was authored as looping; Play and Stop only toggle looping for
    /// such systems.
    /// </summary>
    private bool m_loop;

    public bool isPlaying
    {
        get
        {
            return m_ps.isPlaying;
        }
    }

    void Awake()
    {
        m_ps = GetComponent<ParticleSystem>();
        m_loop = m_ps.main.loop;
        transform.localScale = particleScale;
        var render = m_ps.GetComponent<Renderer>();
        render.sortingLayerName = sortingLayerName;
        render.sortingOrder = sortingOrder;
    }

    public void Emit(int count)
    {
        m_ps.Emit(count);
    }

    public void Play()
    {
        if (m_loop)
        {
            var main = m_ps.main;
            main.loop = true;
        }
        // Play does not call ParticleSystem.Play. It emits emitCount particles and, for looping
        // systems, first turns looping back on.
        m_ps.Emit(emitCount);
    }

    public void Stop()
    {
        if (m_loop)
        {
            var main = m_ps.main;
            // Stop only clears looping; it does not call ParticleSystem.Stop.
            main.loop = false;
        }
    }
}
