/*
 * Drives the edit view of the player's own profile. SetEditProfile copies the shown UIUserProfile
 * into the photo, flag, name and a UIUserMessage preview, then mirrors the message's MessageOption
 * into the toggles and sliders. Each toggle or slider handler edits the local m_option copy and
 * assigns it back to the preview, so effects show live while editing. Name, country and photo
 * changes open child prefabs, and while enabled the view listens to Me's change events to refresh
 * itself. On close, only a changed message text or option sends a setProfile request, and onClose
 * runs after it succeeds, or at once when nothing changed.
 */
using UnityEngine;
using System;
using PriveRen;
using PriveRen.Network;

public class UIUserEditProfile : MonoBehaviour
{
    public UIWidget		widget;
    public UIUserPhoto	userPhoto;
    public UISprite		userNation;
    public UILabel		labelName;
    public UIInput		inputMessage;
    public UIButton		buttonChangeUsername;
    public UISprite		usernameBG;
    public UIButton		buttonChangeCountry;
    public UISprite		countryBG;
    public GameObject	defaultMessage;

    public UIUserMessage	userMessage;

    public UIToggle	toggleScrolling;
    public UIToggle	toggleBlink;
    public UIToggle	toggleRandomColor;
    public UISlider		sliderScrolling;
    public UISlider		sliderBlink;
    public UISlider		sliderColorR;
    public UISlider		sliderColorG;
    public UISlider		sliderColorB;

    public GameObject msgboxInvalidUsernamePrefab;
    public GameObject msgboxInvalidUserStatusMessagePrefab;
    public GameObject	msgboxSetProfileErrorPrefab;
    public UIUserEditBox	editBox;
    public GameObject	changeUsernamePrefab;
    public GameObject	changeCountryPrefab;
    public GameObject	changePhotoPrefab;

    public Action		onClose;

    public bool isOpen	{ get { return gameObject.activeSelf; } }

    /// <summary>
    /// The profile view this editor was filled from; saved name, country and message are written
    /// back into it so it shows them when the view switches back.
    /// </summary>
    UIUserProfile	m_profile;
    /// <summary>
    /// Working copy of the message effects; assigning it through userMessage.Option is what runs
    /// the preview's SetOption and applies each change.
    /// </summary>
    MessageOption	m_option	= MessageOption.Default;

    void Awake()
    {
    }

    /// <summary>
    /// Handlers are added only while enabled, and OnDisable removes the same ones, so a hidden or
    /// destroyed editor gets no events from Me.
    /// </summary>
    void OnEnable()
    {
        Me.onChangeName		+= OnChangeUsername;
        Me.onChangeNation	+= OnChangeCountry;
        Me.onChangePhoto	+= OnChangePhoto;
    }

    void OnDisable()
    {
        Me.onChangeName		-= OnChangeUsername;
        Me.onChangeNation	-= OnChangeCountry;
        Me.onChangePhoto	-= OnChangePhoto;
    }

    /// <summary>
    /// While random colour runs, the preview chooses its own colours, so the RGB sliders follow the
    /// label's current colour each frame; the slider handlers skip these writes because
    /// isRandomColor is set.
    /// </summary>
    void Update()
    {
        if( m_option.isRandomColor )
        {
            var color = userMessage.curTextColor;
            sliderColorR.value = color.r;
            sliderColorG.value = color.g;
            sliderColorB.value = color.b;
        }
    }

    /// <summary>
    /// uid is not used; everything comes from userProfile and Me.
    /// </summary>
    public void SetEditProfile( int uid, UIUserProfile userProfile )
    {
        m_profile		= userProfile;
        labelName.text	= userProfile.userName;
        userPhoto.SetImage( userProfile.userImage, userProfile.userName );
        userNation.spriteName = userProfile.userNation;
        userNation.MakePixelPerfect();
        // Caps the flag's height at 50 and keeps its aspect ratio: a 120x80 sprite becomes
        // (int)(50*120/80) = 75 wide and 50 high.
        if( userNation.height > 50 )
        {
            int width = (int)(50f * userNation.width / userNation.height);
            userNation.SetDimensions( width, 50 );
        }
        userMessage.Init( userProfile.userMessage.Text, userProfile.userMessage.Option );
        m_option		= userProfile.userMessage.Option;

        // A name can be changed once; after that the button is disabled, the background leaves
        // editBox and is dimmed to 70% black.
        if( Me.isNameChanged == true )
        {
            buttonChangeUsername.isEnabled = false;
            editBox.Remove( usernameBG );
            usernameBG.color = new Color( 0f, 0f, 0f, 0.7f );
        }
        else
        {
            buttonChangeUsername.isEnabled = true;
            usernameBG.color = Color.white;
            editBox.Add( usernameBG );
        }

        if( Me.isCountryChanged == true )
        {
            buttonChangeCountry.isEnabled = false;
            editBox.Remove( countryBG );
            countryBG.color = new Color( 0f, 0f, 0f, 0.7f );
        }
        else
        {
            buttonChangeCountry.isEnabled = true;
            countryBG.color = Color.white;
            editBox.Add( countryBG );
        }

        // Setting these controls may fire their change handlers, which write the same values back
        // into m_option, so the preview stays as initialised.
        toggleScrolling.value	= m_option.isScroll;
        toggleBlink.value		= m_option.isBlink;
        toggleRandomColor.value	= m_option.isRandomColor;
        sliderScrolling.value	= m_option.scroll;
        sliderBlink.value		= m_option.blink;
        sliderColorR.value		= m_option.R;
        sliderColorG.value		= m_option.G;
        sliderColorB.value		= m_option.B;

        // Leaves the preview visible with the text input hidden, and shows the placeholder only
        // when there is no message.
        userMessage.ShowText();
        inputMessage.gameObject.SetActive( false );

        defaultMessage.SetActive( string.IsNullOrEmpty(userMessage.Text) );
    }

    /// <summary>
    /// Compares against the values the editor was opened with; when text or options differ, the
    /// save request decides when onClose runs.
    /// </summary>
    public void OnButtonClose()
    {
        if( userMessage.Text.Equals( m_profile.userMessage.Text ) == false ||
            userMessage.Option != m_profile.userMessage.Option )
        {
            RequestMessage();
        }
        else
        {
            if( onClose != null )
                onClose();
        }
    }


    //--------------------------------------------------------------------------
    public void OnToggleScrolling()
    {
        m_option.isScroll = UIToggle.current.value;
        userMessage.Option = m_option;
    }

    public void OnToggleBlink()
    {
        m_option.isBlink = UIToggle.current.value;
        userMessage.Option = m_option;
    }

    public void OnToggleRandomColor()
    {
        // Random colour on locks the RGB sliders because Update drives them; off unlocks them and
        // puts back the stored fixed colour.
        if( UIToggle.current.value )
        {
            sliderColorR.enabled = false;
            sliderColorG.enabled = false;
            sliderColorB.enabled = false;
        }
        else
        {
            sliderColorR.enabled = true;
            sliderColorG.enabled = true;
            sliderColorB.enabled = true;
            sliderColorR.value = m_option.R;
            sliderColorG.value = m_option.G;
            sliderColorB.value = m_option.B;
        }
        // Set only after the sliders are reset, so slider handlers fired above still see random
        // colour on and leave m_option.R, G and B untouched.
        m_option.isRandomColor = UIToggle.current.value;
        userMessage.Option = m_option;
    }

    public void OnSliderScrolling()
    {
        m_option.scroll = UIProgressBar.current.value;
        userMessage.Option = m_option;
    }

    public void OnSliderBlink()
    {
        m_option.blink = UIProgressBar.current.value;
        userMessage.Option = m_option;
    }

    public void OnSliderColorR()
    {
        // Skipped while random colour is on, so Update's per-frame slider writes never replace the
        // stored fixed colour.
        if( m_option.isRandomColor == false )
        {
            m_option.R = UIProgressBar.current.value;
            userMessage.Option = m_option;
        }
    }

    public void OnSliderColorG()
    {
        if( m_option.isRandomColor == false )
        {
            m_option.G = UIProgressBar.current.value;
            userMessage.Option = m_option;
        }
    }

    public void OnSliderColorB()
    {
        if( m_option.isRandomColor == false )
        {
            m_option.B = UIProgressBar.current.value;
            userMessage.Option = m_option;
        }
    }

    public void OnButtonUsername()
    {
        // Ignores presses while the editor is fading in or out (alpha below 1), so no popup opens
        // mid-tween.
        if( widget.alpha < 1f ) return;

        GameObject obj = NGUITools.AddChild( gameObject, changeUsernamePrefab );
        obj.SetActive( true );
    }

    public void OnButtonNation()
    {
        if( widget.alpha < 1f ) return;

        GameObject obj = NGUITools.AddChild( gameObject, changeCountryPrefab );
        obj.SetActive( true );
    }

    public void OnButtonPhoto()
    {
        if( widget.alpha < 1f ) return;

        GameObject obj = NGUITools.AddChild( gameObject, changePhotoPrefab );
        UIUserChangePhoto cp = obj.GetComponent<UIUserChangePhoto>();
        cp.onClosePhoto = OnCloseChangeImage;
        obj.SetActive( true );
    }

    /// <summary>
    /// Called by the photo picker with the chosen image; the preview shows it at once, and a
    /// request is sent only when it differs from Me.image.
    /// </summary>
    void OnCloseChangeImage( string image )
    {
        userPhoto.SetImage( image, Me.name );
        if( Me.image != image )
            RequestPhoto( image );
    }

    /// <summary>
    /// Swaps the preview for an input box preloaded with the current text and focused, hiding the
    /// placeholder meanwhile.
    /// </summary>
    public void OnButttonMessage()
    {
        inputMessage.value = userMessage.Text;
        inputMessage.gameObject.SetActive( true );
        inputMessage.isSelected = true;

        userMessage.HideText();

        defaultMessage.SetActive( false );
    }

    /// <summary>
    /// Commits the trimmed input to the preview. Text over 150 characters opens an error box that
    /// refocuses the input when dismissed, leaving the input open and the preview unchanged; empty
    /// text is accepted and brings back the placeholder.
    /// </summary>
    public void OnInputMessage()
    {
        string message = UIInput.current.value.Trim();
        if( string.IsNullOrEmpty(message) == false )
        {
            int len = message.ToCharArray().Length;
            if( len > 150 )
            {	// Invalid User Message Box
                OpenMessageBox( msgboxInvalidUserStatusMessagePrefab,
                    (bool bOK) =>
                    {
                        inputMessage.isSelected = true;
                    } );
                return;
            }
        }

        userMessage.Text = message;
        userMessage.ShowText();

        inputMessage.gameObject.SetActive( false );

        defaultMessage.SetActive( string.IsNullOrEmpty(userMessage.Text) );
    }

    /// <summary>
    /// Runs when Me reports a new name: refreshes the label, the stored profile and the photo,
    /// which is drawn with the name, then applies the once-only lock again.
    /// </summary>
    void OnChangeUsername()
    {
        labelName.text = Me.name;
        m_profile.userName = Me.name;
        userPhoto.SetImage( Me.image, Me.name );

        if( Me.isNameChanged == true )
        {
            buttonChangeUsername.isEnabled = false;
            editBox.Remove( usernameBG );
            usernameBG.color = new Color( 0f, 0f, 0f, 0.7f );
        }
        else
        {
            buttonChangeUsername.isEnabled = true;
            usernameBG.color = Color.white;
            editBox.Add( usernameBG );
        }
    }

    /// <summary>
    /// Same 50-pixel height cap as SetEditProfile, then the stored profile and the once-only
    /// country lock are updated.
    /// </summary>
    void OnChangeCountry()
    {
        userNation.spriteName = Me.nation;
        userNation.MakePixelPerfect();
        if( userNation.height > 50 )
        {
            int width = (int)(50f * userNation.width / userNation.height);
            userNation.SetDimensions( width, 50 );
        }
        m_profile.userNation	= Me.nation;

        if( Me.isCountryChanged == true )
        {
            buttonChangeCountry.isEnabled = false;
            editBox.Remove( countryBG );
            countryBG.color = new Color( 0f, 0f, 0f, 0.7f );
        }
        else
        {
            buttonChangeCountry.isEnabled = true;
            countryBG.color = Color.white;
            editBox.Add( countryBG );
        }
    }

    void OnChangePhoto()
    {
        userPhoto.SetImage( Me.image, Me.name );
    }

    /// <summary>
    /// Sends only the image field. On success the editor, Me and the profile's user info photo take
    /// the new image; on error the editor shows Me.image again, which is still the old one, and an
    /// error box opens.
    /// </summary>
    void RequestPhoto( string image )
    {
        NetSetProfile.Param param	= new NetSetProfile.Param();
        param.profile				= "image";
        param.value					= image;

        GameNet.Request<NetSetProfile>( "setProfile", param,
            (int error, NetSetProfile data) =>
            {
                if( error == 0 )
                {
                    userPhoto.SetImage( image, Me.name );
                    Me.SetImage( image );
                    m_profile.userInfo.userPhoto.SetImage( image, Me.name );
                }
                else
                {
                    userPhoto.SetImage( Me.image, Me.name );
                    OpenMessageBox( msgboxSetProfileErrorPrefab, null );
                }
            }
            );
    }

    /// <summary>
    /// Sends the message text with its options packed by ToData64. Only success copies the edit
    /// into m_profile and closes; on error the editor closes only when the box returns bOK false,
    /// otherwise it stays open so close can be pressed again to retry.
    /// </summary>
    void RequestMessage()
    {
        NetGetProfile.Message msg	= new NetGetProfile.Message();
        msg.text					= userMessage.Text;
        msg.option					= userMessage.Option.ToData64();

        NetSetProfile.Param param	= new NetSetProfile.Param();
        param.profile				= "message";
        param.value					= msg;

        GameNet.Request<NetSetProfile>( "setProfile", param,
            (int error, NetSetProfile data) =>
            {
                if( error == 0 )
                {
                    m_profile.userMessage.Init( userMessage.Text, userMessage.Option );
                    if( onClose != null )
                        onClose();
                }
                else
                {
                    OpenMessageBox( msgboxSetProfileErrorPrefab,
                        (bool bOK) =>
                        {
                            if( bOK == false )
                            {
                                if( onClose != null )
                                    onClose();
                            }
                        }
                        );
                }
            }
            );
    }

    /// <summary>
    /// Adds the prefab as a child and destroys it once the box returns a result, after running
    /// callback; a prefab without UIMessageBox is destroyed at once and callback never runs.
    /// </summary>
    void OpenMessageBox( GameObject prefab, Action<bool> callback )
    {
        GameObject obj		= NGUITools.AddChild( gameObject, prefab );
        UIMessageBox mb		= obj.GetComponent<UIMessageBox>();
        if( mb != null )
        {
            mb.OpenBox (
                (bool bOK) =>
                {
                    if( callback != null )
                        callback( bOK );
                    Destroy( obj );
                }
            );
        }
        else
        {
            Destroy( obj );
        }
    }
}
