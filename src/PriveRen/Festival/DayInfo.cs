/*
 * Value type for one festival day's number, date and three flags; because it is a struct, changing
 * a flag on a copy leaves the stored original unchanged.
 */
using System;

namespace PriveRen.Festival
{
    public struct DayInfo
    {
        public DayInfo(int no, DateTime date, bool start, bool end, bool close)
        {
            day = no;
            this.date = date;

            isClose = close;
            isEnd = end;
            isStart = start;
        }

        public int day { get; private set; }
        public DateTime date { get; private set; }

        // 다음 일차가 있는지 여부
        public bool isClose { get; set; }

        // 현재가 마지막 일차 인지 여부
        public bool isEnd { get; set; }

        // 현재가 시작 일차인지 여부
        public bool isStart { get; set; }
    }
}
