namespace PriveRen
{
    /// <summary>Outcome of a battle for the local player, sent as saveMatch's winpoint (NetSaveMatch.Lose/Draw/Win).</summary>
    public enum WinnerType
    {
        WinnerMatch = 0,
        Draw = 1,
        WinnerUser = 2,
    }
}
