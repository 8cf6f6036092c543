/*
 * Wraps one visualiser bar. Setting value fills the progress bar and stretches the effect's Y
 * scale to match, while color and width apply to both the bar fill and the effect.
 */
using UnityEngine;

public class UISoundEQSample : MonoBehaviour 
{
    [SerializeField] UIProgressBar progress;
    [SerializeField] UISprite effect;
    [SerializeField] Transform effectTR;

    float m_value;
    public float value
    {
        get { return m_value; }
        set { progress.value = m_value = value; effectTR.localScale = new Vector3(1.3f, value, 1f); }
    }
    
    public Color color
    {
        set { progress.foregroundWidget.color = effect.color = value; }
    }
    
    public int width
    {
        set
        {
            progress.foregroundWidget.SetDimensions(value, progress.foregroundWidget.height);
            effect.SetDimensions(value, effect.height);
        }
    }
}
