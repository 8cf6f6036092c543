/*
 * Reads one quest table row, taking the id, goal count and reward from its first three columns.
 */
using UnityEngine;

namespace PriveRen.Festival
{
    public class QuestData
    {
        public QuestData(int[] data)
        {
            id = data[0];   // 퀘스트 id
            goal = data[1]; // 목표 횟수
            reward = data[2];   // 보상
        }

        public int id { get; private set; }
        public int goal { get; private set; }
        public int reward { get; private set; }
    }
}
