/*
 * Confirmation popup that enables its accept button only when the player types the confirm word,
 * ignoring case, and reports the choice to the caller. Open stores a callback and shows the popup.
 * Accept calls the callback with true, while cancel or the back button calls it with false, and
 * both then close the popup. OnDisable empties the input, so each opening starts blank with accept
 * disabled.
 */
using UnityEngine;

//-------------------------------------------------
//
// Switch Warning Popup Control.
//
//-------------------------------------------------
public class UISwitchWarning : UIPopupPanel
{
    //------------------------------------------
    //
    // Constant Values.
    //
    //------------------------------------------
    private const string acceptText = "confirm";

    //-------------------------------------------------
    //
    // Inspector
    //
    //-------------------------------------------------
    public UIInput      input;
    public UIButton     acceptButton;

    //-------------------------------------------------
    //
    // Member Variables
    //
    //-------------------------------------------------
    private System.Action<bool>    m_onCallback;

    //-------------------------------------------------
    //
    // Awake
    //
    //-------------------------------------------------
    void Awake()
    {
    }

    //-------------------------------------------------
    //
    // MonoBehaviour.
    //
    //-------------------------------------------------
    void OnEnable()
    {
        // OnButtonCancel 을 백버튼에 등록
        UISceneManager.onBackButton += OnButtonCancel;

        // Accept starts disabled every time the popup opens.
        acceptButton.isEnabled = false;

        OpenTween(null);
    }

    //-------------------------------------------------
    //
    // On Disable
    //
    //-------------------------------------------------
    void OnDisable()
    {
        input.value = string.Empty;

        //OnButtonCancel 을 백버튼에서 제거
        UISceneManager.onBackButton -= OnButtonCancel;
    }

    //-------------------------------------------------
    //
    // Open Panel
    //
    //-------------------------------------------------
    public void Open(System.Action<bool> callback)
    {
        // The callback is kept until the next Open replaces it.
        m_onCallback = callback;

        gameObject.SetActive(true);
    }

    //-------------------------------------------------
    //
    // Input Submit Event.
    //
    //-------------------------------------------------
    public void OnInputSubmit()
    {
        // Checked on submit: a case-insensitive match to the word, such as "CONFIRM", enables
        // accept, and any other text or an empty field disables it.
        if(!string.IsNullOrEmpty(UIInput.current.value))
        {
            acceptButton.isEnabled = (string.Compare(acceptText, UIInput.current.value, true) == 0);
        }
        else
            acceptButton.isEnabled = false;
    }

     //-------------------------------------------------
    //
    // Accept Event.
    //
    //-------------------------------------------------
    public void OnButtonAccept()
    {
        // The callback runs before the closing tween starts.
        if(m_onCallback != null) m_onCallback(true);

        CloseTween();
    }

    //-------------------------------------------------
    //
    // Cancel Event.
    //
    //-------------------------------------------------
    public void OnButtonCancel()
    {
        if(m_onCallback != null) m_onCallback(false);

        CloseTween();
    }
}
