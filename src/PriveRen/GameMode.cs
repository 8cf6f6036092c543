namespace PriveRen
{
    /// <summary>
    /// The kind of play under way. Stored as a byte in the replay header and sent by name to
    /// Analytics. INVALID is 0 so that an unset field reads as "no mode yet" (UIPlayPause).
    /// </summary>
    public enum GameMode
    {
        INVALID = 0,
        NONE = 1,
        SINGLE = 2,
        CAMPAIGN = 3,
        BATTLE = 4,
        AI = 5,
        FESTIVAL = 6,
        MISSION = 7,
        REPLAY = 8,
        TUTORIAL = 9,
        TOOL = 10,
    }
}
