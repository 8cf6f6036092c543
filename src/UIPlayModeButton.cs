/*
 * Shows the current mirror and speed settings on a button, refreshing both labels from the
 * player's options each time it is enabled; the bracketed hex codes are NGUI color tags around the
 * values.
 */
using UnityEngine;
using PriveRen;

//-------------------------------------------------
//
// Play Mode Button Description Label.
//
//-------------------------------------------------
public class UIPlayModeButton : MonoBehaviour
{
    public UILabel  labelMirror;
    public UILabel  labelSpeed;

    void OnEnable()
    {
        labelMirror.text = string.Format("Mirror [00eaff]{0}", Me.gameOption.mirror.ToShortText());
        labelSpeed.text = string.Format("Speed [ffbb00]{0}", Me.gameOption.speed.ToText());
    }

    private void OnClick()
    {
    }
}
