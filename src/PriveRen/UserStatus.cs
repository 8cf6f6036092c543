namespace PriveRen
{
    /// <summary>
    /// What the local player is doing. Sent as an int when a challenge is refused; the challenger
    /// reads it back as this type.
    /// </summary>
    public enum UserStatus
    {
        StandBy = 0,
        Busy = 1,
        Playing = 2,
        Refuse = 3,
        Logging = 4,
    }
}
