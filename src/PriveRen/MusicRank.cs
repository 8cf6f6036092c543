namespace PriveRen
{
    /// <summary>
    /// Grade of a play, worst to best. Packed in 4 bits of a music record and sent to the server
    /// as an int. NONE (no record) and FAIL are also known as RANK_NONE and RANK_F.
    /// </summary>
    public enum MusicRank
    {
        NONE = 0,
        RANK_NONE = NONE,
        FAIL = 1,
        RANK_F = FAIL,
        RANK_D = 2,
        RANK_C = 3,
        RANK_B = 4,
        RANK_A = 5,
        RANK_S = 6,
        RANK_SS = 7,
        RANK_P = 8,
    }
}
