/*
 * Serializable settings for how notes look and animate: sprites for each note look, colors and
 * curves for long and link notes, and timings for the flash, duel and speed-change effects. Each
 * nested class carries the System.Serializable attribute, so Unity can store its values and show
 * them in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class NoteOption
{
    [System.Serializable]
    public class NoteSprite
    {
        public Sprite noteShort;
        public Sprite noteLong;
        public Sprite noteLink;
        public Sprite noteTail;
        public Sprite noteDir;
        public Sprite noteMiss;
    }

    [System.Serializable]
    public class GuideColor
    {
        public Color start;
        public Color end;
    }

    [System.Serializable]
    public class LineColor
    {
        public Color start;
        public Color endStart;
        public Color endEnd;
    }

    [System.Serializable]
    public class LongOption
    {
        public AnimationCurve longCurve;
        /// <summary>
        /// By default X and Y go from 1.1 to 2.3 while Z stays at 1.
        /// </summary>
        public Vector3 fromFill = new Vector3(1.1f, 1.1f, 1.0f);
        public Vector3 toFill = new Vector3(2.3f, 2.3f, 1.0f);
        public Color fromColor = Color.white;
        public Color toColor = Color.white;
    }

    [System.Serializable]
    public class LinkOption
    {
        public GuideColor[] guideColor;
        public LineColor lineColor;
        public Color fromColor = Color.white;
        public Color toColor = Color.white;
        /// <summary>
        /// Color32 uses 0 to 255 per channel and converts implicitly to Color's 0 to 1 range, so
        /// 255, 131, 0 becomes about 1, 0.51, 0.
        /// </summary>
        public Color startLinkColor = new Color32(255, 131, 0, 255);
        public Color pointLinkColor = new Color32(255, 131, 0, 255);
        public Color missLinkColor = new Color32(50, 50, 50, 255);
    }

    /// <summary>
    /// Shown code reads only this curve and the link and miss sprites from this class.
    /// </summary>
    public AnimationCurve animationCurve;
    public LongOption longOption;
    public LinkOption linkOption;

    public NoteSprite noteSprites;
    public Color startColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
    public float flashTime = 0.167f;

    public float duelTime = 0.0339f;
    public Color duelStart = new Color(0.4f, 0.4f, 0.4f, 0.9f);
    public Color duelColor = Color.white;

    public float speedChangeTime = 0.5f;
}
