namespace PriveRen
{
    /// <summary>Mirroring of a chart's keys and directions, cycled None → All.</summary>
    public enum MirrorMode
    {
        None = 0,
        RightLeft = 1,
        TopDown = 2,
        All = 3,
    }
}
