namespace PriveRen
{
    /// <summary>
    /// Swipe direction of a short note, the chart's value cast directly: 1..8 clockwise from TOP
    /// (NoteReader's mirror tables swap them accordingly).
    /// </summary>
    public enum NoteDirectionMode
    {
        NONE = 0,
        TOP = 1,
        TOPRIGHT = 2,
        RIGHT = 3,
        BOTTOMRIGHT = 4,
        BOTTOM = 5,
        BOTTOMLEFT = 6,
        LEFT = 7,
        TOPLEFT = 8,
    }
}
