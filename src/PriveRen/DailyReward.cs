/*
 * Turns one split table row into a daily reward, parsing columns 0, 1 and 5 as integers; columns 2
 * to 4 are skipped.
 */
using UnityEngine;
using System;

namespace PriveRen
{
    [Serializable]
    public class DailyReward
	{
		public DailyReward(string[] temp)
		{
			order = int.Parse(temp[0]);
			gold = int.Parse(temp[1]);

			interval = int.Parse(temp[5]);
		}


		public int order { get; private set; }
		public int gold { get; private set; }
		public int interval { get; private set; }
    }
}
