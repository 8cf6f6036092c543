/*
 * Builds one reward tier from a table row, chaining its start to the previous tier and attaching
 * the stone at list position id minus one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen.Festival
{
    public class RewardData
    {
        public RewardData(int[] data, RewardData lastData, List<int[]> stones)
        {
            id = data[0];   // 보상 id
            end = data[1];  // 끝 구간
            point = data[2];    // 필요 점수
            crystal = data[3];  // 크리스탈 보상

            // 보상 구간 시작
            if (lastData != null)
            {
                // If the previous tier ends at 100, this one starts at 101; the first tier starts
                // at its own end value.
                start = lastData.end + 1;
            }
            else
            {
                start = end;
            }

            // 스톤 보상
            int stoneidx = id - 1;
            // Ids outside 1 to stones.Count get no stone.
            stone = stones != null && stoneidx >= 0 && stoneidx < stones.Count ? new Stone(stones[stoneidx]) : null;
        }

		public int id { get; private set; }				// 보상 Index
		public int start { get; private set; }			// 시작 점수
		public int end { get; private set; }            // 끝 점수
        public int point { get; private set; }          // 필요 점수
        public int crystal { get; private set; }        // 크리스탈 보상
        public Stone stone { get; private set; }
    }
}
