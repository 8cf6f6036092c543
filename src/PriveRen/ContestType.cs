namespace PriveRen
{
    /// <summary>Festival contest, by the server's contest id; None (0) is no contest.</summary>
    public enum ContestType
    {
        None = 0,
        Survival = 1,
        Concours = 2,
    }
}
