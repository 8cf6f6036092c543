namespace PriveRen
{
    /// <summary>Main skill of a stone; a data value of the skill and attribute tables.</summary>
    public enum PrimaryAttribute
    {
        None = 0,
        Heal = 1,
        Shiled = 2,
        Dispel = 3,
        Meteor = 4,
        Blizzard = 5,
        Bomb = 6,
        Thunder = 7,
        Poison = 8,
        Quake = 9,
        Cloud = 10,
        Flash = 11,
        Speed = 12,
        Silence = 13,
        Friendly = 14,
    }
}
