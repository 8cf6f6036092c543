/*
 * Every frame, paints all listed widgets one color picked at random from colors. Turns itself off
 * when either array is empty.
 */
using UnityEngine;

public class UIRandColor : MonoBehaviour
{
    public UIWidget[] widget;
    public Color[] colors;

    private int m_index;
    private Color m_color;

    void Awake()
    {
    }

    void OnEnable()
    {
        if (widget.Length == 0 || colors.Length == 0)
        {
            enabled = false;
        }
    }

    void Update()
    {
        int index = UnityEngine.Random.Range(0, colors.Length);
        // A repeat is bumped to the next index, so consecutive frames differ when there are at
        // least two colors. With one color, (0+1)%1 keeps index 0.
        if (index == m_index)
        {
            index = (index + 1) % colors.Length;
        }
        m_index = index;
        m_color = colors[m_index];
        for (int i = 0; i < widget.Length; i++)
        {
            widget[i].color = m_color;
        }
    }
}
