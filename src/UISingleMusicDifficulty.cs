/*
 * Shows one button per difficulty and tints an effect sprite to match. SetDifficulty sets that
 * state at once from a MusicMode. Each button handler steps once through the cycle EASY, NORMAL,
 * HARD, EXTREME, ANOTHER and back to EASY, fading the colour and reporting the new mode to
 * singleMode. The class keeps no mode field, so the active button is its only record of the
 * current level.
 */
using UnityEngine;
using PriveRen;

public class UISingleMusicDifficulty : MonoBehaviour 
{
    public UISingleMode     singleMode;
    public GameObject       buttonEasy;
    public GameObject       buttonNormal;
    public GameObject       buttonHard;
    public GameObject       buttonExtreme;
    public GameObject       buttonHidden;
    public UISprite         spriteEffet;
    public Color            colorEasy;
    public Color            colorNormal;
    public Color            colorHard;
    public Color            colorExtreme;
    public Color            colorHidden;

    /// <summary>
    /// Length of each colour fade in the button handlers; SetDifficulty ignores it and sets the
    /// colour immediately.
    /// </summary>
    public float            duration = 0.2f;

    public void SetDifficulty(PriveRen.MusicMode mode)
    {
        // Exactly one button stays active for the five listed modes, and any other mode hides all
        // five.
        buttonEasy.SetActive(mode == MusicMode.EASY);        buttonNormal.SetActive(mode == MusicMode.NORMAL);
        buttonHard.SetActive(mode == MusicMode.HARD);
        buttonExtreme.SetActive(mode == MusicMode.EXTREME);        buttonHidden.SetActive(mode == MusicMode.ANOTHER);

        // There is no default case, so an unlisted mode keeps the sprite's previous colour.
        switch(mode)
        {
            case MusicMode.EASY: 
                    spriteEffet.color = colorEasy;
                break;
            case MusicMode.NORMAL: 
                    spriteEffet.color = colorNormal;
                break;
            case MusicMode.HARD: 
                    spriteEffet.color = colorHard;
                break;
            case MusicMode.EXTREME: 
                    spriteEffet.color = colorExtreme;
                break;
            case MusicMode.ANOTHER: 
                    spriteEffet.color = colorHidden;
                break;
        }

    }


    /// <summary>
    /// The menu label names the level this handler moves to, not its own: pressing Easy selects
    /// NORMAL.
    /// </summary>
    [ContextMenu("Change Normal")]
    public void OnButtonEasy()
    {
        buttonEasy.SetActive(false);
        buttonNormal.SetActive(true);

        // Each fade starts from the sprite's current colour, so a press during a fade continues
        // from the colour already reached.
        TweenColor.Begin(spriteEffet.gameObject, duration, colorNormal);

        singleMode.OnChangeDifficulty(MusicMode.NORMAL);
    }

    [ContextMenu("Change Hard")]
    public void OnButtonNormal()
    {
        buttonNormal.SetActive(false);
        buttonHard.SetActive(true);

        TweenColor.Begin(spriteEffet.gameObject, duration, colorHard);

        singleMode.OnChangeDifficulty(MusicMode.HARD);
    }

    [ContextMenu("Change Extreme")]
    public void OnButtonHard()
    {
        buttonHard.SetActive(false);
        buttonExtreme.SetActive(true);

        TweenColor.Begin(spriteEffet.gameObject, duration, colorExtreme);

        singleMode.OnChangeDifficulty(MusicMode.EXTREME);
    }
   
    [ContextMenu("Change Hidden")]
    public void OnButtonExtreme()
    {
        buttonExtreme.SetActive(false);
        buttonHidden.SetActive(true);

        TweenColor.Begin(spriteEffet.gameObject, duration, colorHidden);

        singleMode.OnChangeDifficulty(MusicMode.ANOTHER);
    }

    /// <summary>
    /// ANOTHER, shown by buttonHidden, wraps back to EASY to close the cycle.
    /// </summary>
    [ContextMenu("Change Easy")]
    public void OnButtonHidden()
    {
        buttonHidden.SetActive(false);
        buttonEasy.SetActive(true);

        TweenColor.Begin(spriteEffet.gameObject, duration, colorEasy);

        singleMode.OnChangeDifficulty(MusicMode.EASY);
    }
}
