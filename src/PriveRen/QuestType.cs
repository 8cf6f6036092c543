namespace PriveRen
{
    /// <summary>Festival mission, by its mission id.</summary>
    public enum QuestType
    {
        SingleRankS = 1,
        BattleWin = 2,
        AllCombo = 3,
        Challenge = 4,
    }
}
