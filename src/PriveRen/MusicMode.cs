namespace PriveRen
{
    /// <summary>
    /// Chart difficulty. The value is the chart's noteid: Music keeps its charts in an array
    /// indexed by it, and coupon counts are indexed the same way.
    /// </summary>
    public enum MusicMode
    {
        EASY = 0,
        NORMAL = 1,
        HARD = 2,
        EXTREME = 3,
        ANOTHER = 4,
    }
}
