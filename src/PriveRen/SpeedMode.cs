namespace PriveRen
{
    /// <summary>
    /// Note speed, 0.5 to 8.5 in steps of 0.5 (SpeedModeExtensions.ToText). The values are stored
    /// in replays, mission tables and stone values, so SPEED_05 is 1 and the steps are contiguous.
    /// Min/Max and the names the skills and the speed buttons use for the ends are aliases of the
    /// slowest and fastest speed.
    /// </summary>
    public enum SpeedMode
    {
        NONE = 0,
        SPEED_05 = 1,
        SPEED_10 = 2,
        SPEED_15 = 3,
        SPEED_20 = 4,
        SPEED_25 = 5,
        SPEED_30 = 6,
        SPEED_35 = 7,
        SPEED_40 = 8,
        SPEED_45 = 9,
        SPEED_50 = 10,
        SPEED_55 = 11,
        SPEED_60 = 12,
        SPEED_65 = 13,
        SPEED_70 = 14,
        SPEED_75 = 15,
        SPEED_80 = 16,
        SPEED_85 = 17,

        Min = SPEED_05,
        Max = SPEED_85,
        SPEED_EX2 = SPEED_05,
        SPEED_115 = SPEED_05,
        SPEED_MAX = SPEED_85,
    }
}
