namespace PriveRen
{
    /// <summary>Extra effect of a stone; a data value of the tables, the server and the battle room.</summary>
    public enum SecondaryAttribute
    {
        None = 0,
        Cooldown = 1,
        ManaCost = 2,
        Damage = 3,
        Vampire = 4,
        Disease = 5,
        ManaBurn = 6,
        Fast = 7,
        Slow = 8,
        PassiveCapsule = 9,
        PassiveBarrier = 10,
        PassiveMaxHP = 11,
        PassiveMaxMP = 12,
        RegenerationHP = 13,
        RegenerationMP = 14,
    }
}
