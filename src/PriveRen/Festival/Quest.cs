/*
 * Quest pairs one quest's data with the player's progress: id, target and reward amounts read
 * through to the data, and curCount is fixed when the quest is built, zero by default.
 */
namespace PriveRen.Festival
{
    public struct Quest
    {
        private FestivalQuest.QuestData m_data;

        public Quest(FestivalQuest.QuestData data) : this()
        {
            curCount = 0;
            m_data = data;
        }

        public Quest(int count, FestivalQuest.QuestData data) : this()
        {
            curCount = count;
            m_data = data;
        }

        public int id { get { return m_data.id; } }
        public int curCount { get; private set; }
        public int tarCount { get { return m_data.tarCount; } }
        public int rewardCount { get { return m_data.rewardCount; } }
        public int rewardDiamond { get { return m_data.rewardDiamond; } }
    }
}
