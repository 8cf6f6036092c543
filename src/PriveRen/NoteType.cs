namespace PriveRen
{
    /// <summary>
    /// Kind of a chart entry. The five played kinds take 0..4: NotePool keeps one queue for each,
    /// indexed by the value. The entries that are never pooled lie outside that range.
    /// </summary>
    public enum NoteType
    {
        NONE = -1,
        SHORT = 0,
        LONG = 1,
        LINK = 2,
        LINKTAIL = 3,
        BOMB = 4,
        EVENT = 5,
        SOUND = 6,
        TEMPO = 7,
    }
}
