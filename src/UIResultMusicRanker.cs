/*
 * Popup that announces the player's new place on a song's ranking. InitPanel must run before the
 * panel is turned on. It stores the place, the album texture and the close callback, and sets the
 * init flag. OnEnable needs that flag to play the sound and, once the open tween finishes, show
 * the badge for place 1, 2 or 3. Turning the panel off clears the texture and the flag and reports
 * the close a single time.
 */
using UnityEngine;

public class UIResultMusicRanker : UIPopupPanel
{
    public GameObject ranking1;
    public GameObject ranking2;
    public GameObject ranking3;
    public UITexture texture;
    public AudioClip openSound;

    private int m_ranking;
    private System.Action<GameObject> m_onClose;
    private bool m_init = false;

    void Awake()
    {
        ranking1.SetActive(false);
        ranking2.SetActive(false);
        ranking3.SetActive(false);
    }

    void OnEnable()
    {
        if( m_init )
        {
            NGUITools.PlaySound(openSound);
            OpenTween(()=>{
                // A place outside 1 to 3 shows no badge at all.
                switch(m_ranking)
                {
                case 1: ranking1.SetActive(true); break;
                case 2: ranking2.SetActive(true); break;
                case 3: ranking3.SetActive(true); break;
                }
            });
        }
    }

    void OnDisable()
    {
        texture.mainTexture = null;
        m_init = false;

        if( m_onClose != null )
        {
            m_onClose(gameObject);
            // Cleared after the call, so a later disable without a new InitPanel won't report the
            // close again.
            m_onClose = null;
        }
    }

    public void InitPanel(int ranking, PriveRen.Music music, System.Action<GameObject> onClose)
    {
        m_ranking = ranking;
        texture.mainTexture = music.texture;
        m_onClose = onClose;

        m_init = true;
    }

    public void OnButtonClose()
    {
        CloseTween();
    }
}
