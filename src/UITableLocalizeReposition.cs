/*
 * Requests a UITable relayout at startup and whenever the object is re-enabled under a different
 * localization language. It disables itself when no UITable is present.
 */
using UnityEngine;

public class UITableLocalizeReposition : MonoBehaviour
{
    private UITable m_table;
    /// <summary>
    /// Pending-request counter. On first activation, OnEnable (language still null) and Start both
    /// add one, so the count reaches 2 and the relayout fires on the second LateUpdate.
    /// </summary>
    private int m_reposition;
    private string m_language;
    
    private void Awake()
    {
        m_table = GetComponent<UITable>();
        
        if (m_table == null)
        {
            enabled = false;
            return;
        }
    }

    private void Start()
    {    
        m_language = Localization.language;
        m_reposition++;
    }

    private void OnEnable()
    {
        if (m_language == null || m_language != Localization.language)
        {
            m_reposition++;
            m_language = Localization.language;
        }
    }

    private void LateUpdate()
    {
        if (m_reposition > 0)
        {
            m_reposition--;
            if (m_reposition == 0)
            {
                m_table.repositionNow = true;
            }
        }
    }
}
