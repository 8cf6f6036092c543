namespace PriveRen
{
    /// <summary>
    /// Key (touch button) of a note: the chart's key byte cast directly, KEY_n = n. KEY_8 marks
    /// the half-time point in a chart.
    /// </summary>
    public enum NoteKeyType
    {
        NONE = 0,
        KEY_1 = 1,
        KEY_2 = 2,
        KEY_3 = 3,
        KEY_4 = 4,
        KEY_5 = 5,
        KEY_6 = 6,
        KEY_7 = 7,
        KEY_8 = 8,
    }
}
