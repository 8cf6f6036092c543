/*
 * Level-up popup. InitPanel sets the new level and the maximum HP with its gain, worked out from
 * HP at the old and new points: 120 and 130 give "MAX HP 130 (+10)". Enabling the popup plays the
 * sound 0.8 seconds later. OnTweenComplete hides the popup and reports the close.
 */
using UnityEngine;
using PriveRen;

public class UIResultUserLevelUp : MonoBehaviour
{
    public UILabel labelLevel;
    public UILabel labelMaxHP;
	public AudioClip levelupSound;

    private System.Action<GameObject> m_onClose;

    void OnEnable()
    {
        // Invoke finds the method by its name, so renaming PlaySound stops the sound.
        Invoke("PlaySound", 0.8f);
    }

    public void InitPanel(int cursp, int newsp, int newLevel, System.Action<GameObject> onClose)
    {
        m_onClose = onClose;

        labelLevel.text = string.Format("LEVEL {0}", newLevel);

        int curhp = (int)GameApp.levelTable.GetHP(cursp);
        int newhp = (int)GameApp.levelTable.GetHP(newsp);
        labelMaxHP.text = string.Format("MAX HP {0} (+{1})", newhp, newhp - curhp);
    }

    void PlaySound()
	{
        NGUITools.PlaySound(levelupSound);
	}

    public void OnTweenComplete()
    {
        gameObject.SetActive(false);

        if( m_onClose != null )
        {
            m_onClose(gameObject);
        }
    }

}
