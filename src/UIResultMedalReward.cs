/*
 * A popup that reveals earned medals one by one. InitPanel must run before the object is enabled,
 * because OnEnable animates only when m_init is set; it plays the open tween and then starts the
 * reveal coroutine. Disabling clears m_init and hands this object to the close callback once.
 */
using UnityEngine;
using System.Collections;

public class UIResultMedalReward : UIPopupPanel
{
    public UISprite[] medals;
    public UIGrid itemGrid;
    public AudioClip medalSound;

    private int m_medalCount;
    private System.Action<GameObject> m_onClose;
    private bool m_init;

    void Awake()
    {
        // All medals start hidden so the coroutine can reveal them in order.
        for (int i = 0; i < medals.Length; ++i)
        {
            medals[i].gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        if (m_init)
        {
            OpenTween(delegate()
            {
                StartCoroutine(UpdateMedal(m_medalCount));
            });
        }
    }

    void OnDisable()
    {
        m_init = false;

        if (m_onClose != null)
        {
            m_onClose(gameObject);
            m_onClose = null;
        }
    }

    public void InitPanel(int medalCount, System.Action<GameObject> onClose)
    {
        m_medalCount = medalCount;

        m_onClose = onClose;

        m_init = true;
    }

    private IEnumerator UpdateMedal(int medalCount)
    {
        // Counts beyond the number of medal sprites are ignored. For medalCount 3 the medals
        // appear at about 0, 0.4 and 0.8 seconds, each with the medal sound.
        for (int i = 0; i < medalCount; ++i)
        {
            if (i < medals.Length)
            {
                medals[i].gameObject.SetActive(true);
                NGUITools.PlaySound(medalSound);
                itemGrid.Reposition();

                yield return new WaitForSeconds(0.4f);
            }
        }
    }

    public void OnButtonClose()
    {
        CloseTween();
    }
}
