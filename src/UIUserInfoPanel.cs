/*
 * Popup that shows one player's profile and can switch to the editor. OpenUser shows the panel,
 * fetches the profile by uid and fades the profile view in once the server answers. The edit
 * button creates a single UIUserEditProfile child on first use, refills it from the profile view
 * and cross-fades to it, and the editor's onClose fades back. Both the back button and the close
 * button go through OnButtonClose, which lets a visible editor save first. Disabling the panel
 * hides the profile view and destroys the editor, so the next opening starts fresh.
 */
using UnityEngine;
using System.Collections;
using PriveRen.Network;

public class UIUserInfoPanel : UIPopupPanel
{
    public UIUserProfile	userProfile;
    public GameObject		editProfilePrefab;

    int						m_uid;
    UIUserEditProfile		m_editProfile;

    void Awake()
    {
        // The profile view stays hidden until getProfile succeeds.
        userProfile.gameObject.SetActive( false );
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;

        userProfile.gameObject.SetActive( false );
        if( m_editProfile != null )
        {
            // Deactivated first so the editor's OnDisable removes its Me handlers at once, since
            // Destroy takes effect later in the frame.
            m_editProfile.gameObject.SetActive( false );
            Destroy( m_editProfile.gameObject );
            m_editProfile	= null;
        }
    }

    public void OpenUser( int uid )
    {
        m_uid = uid;

        gameObject.SetActive( true );
        OpenTween();

        NetGetProfile.Param param	= new NetGetProfile.Param();
        param.uid					= m_uid;

        GameNet.Request<NetGetProfile>( "getProfile", param,
            (int error, NetGetProfile data) =>
            {
                if( uid != m_uid ) return;
                if( error == 0 )
                {
                    if( !gameObject.activeInHierarchy ) return;
                    userProfile.SetProfile( uid, data );
                    StartCoroutine( OpenTween(userProfile.widget, null) );
                }
                else
                {
                    // On failure the profile view stays hidden.
                    Debug.LogWarning( "Invalid userid : " + uid );
                }
            }
            );
    }

    public void OnButtonClose()
    {
        if( m_editProfile != null && m_editProfile.gameObject.activeSelf )
        {
            // Ignored while the editor is fading; otherwise the editor saves if needed and calls
            // OnEditClose itself.
            if( m_editProfile.widget.alpha < 1f ) return;

            m_editProfile.OnButtonClose();
        }
        else
        {
            CloseTween();
        }
    }

    public void OnButtonEdit()
    {
        if( userProfile.widget.alpha < 1f ) return;

        if( m_editProfile == null )
        {
            GameObject obj		= NGUITools.AddChild( gameObject, editProfilePrefab );
            m_editProfile		= obj.GetComponent<UIUserEditProfile>();
            m_editProfile.onClose = OnEditClose;
        }

        m_editProfile.SetEditProfile( m_uid, userProfile );
        StartCoroutine( OpenTween(m_editProfile.widget, userProfile.widget) );
    }

    void OnEditClose()
    {
        if( m_editProfile != null )
        {
            if( m_editProfile.widget.alpha < 1f ) return;

            StartCoroutine( OpenTween(userProfile.widget, m_editProfile.widget) );
        }
    }

    public float tweenDuration = 0.4f;
    /// <summary>
    /// Fades open from 0 to 1 over tweenDuration while close fades the other way, then deactivates
    /// close. With 0.4 s and 0.1 s frames, alpha goes 0.25, 0.5, 0.75, 1. The final check covers a
    /// loop that never ran, as with tweenDuration zero or less.
    /// </summary>
    IEnumerator OpenTween( UIWidget open, UIWidget close )
    {
        open.alpha = 0f;
        open.gameObject.SetActive( true );

        float t		= 0f;
        float a		= 0f;
        while( t < tweenDuration )
        {
            t	+= Time.deltaTime;
            a	= Mathf.Lerp( 0f, 1f, t / tweenDuration );

            open.alpha	= a;
            if( close != null )
                close.alpha	= 1f - a;
            yield return null;
        }

        if( close != null )
            close.gameObject.SetActive( false );

        if( open.alpha < 1f )	open.alpha = 1f;
    }
}
