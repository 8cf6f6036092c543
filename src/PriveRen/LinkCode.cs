namespace PriveRen
{
    /// <summary>
    /// Account link service; NO is the guest account. The name is the wire value ("linkcode"),
    /// parsed back by name, so each name has a value of its own.
    /// </summary>
    public enum LinkCode
    {
        NO = 0,
        FB = 1,
        GP = 2,
        GC = 3,
    }
}
