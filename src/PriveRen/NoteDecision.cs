namespace PriveRen
{
    /// <summary>
    /// Judgement of a note. Stored in 3 bits in replays; NONE..MISS index the judgement sprites.
    /// </summary>
    public enum NoteDecision
    {
        NONE = 0,
        GREAT = 1,
        COOL = 2,
        GOOD = 3,
        BAD = 4,
        MISS = 5,
        PERFECT = 6,
    }
}
