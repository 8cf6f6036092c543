/*
 * Keeps the player's battle record and remaining gold, filled either from the server's enterMatch
 * response or directly through UpdateInfo, and stamps each fill with server time.
 */
using System;
using UnityEngine;
using PriveRen.Network;

namespace PriveRen
{
    public class UserBattleRecord
    {
        public int ranking { get; private set; }
        public int win { get; private set; }
        public int lose { get; private set; }
        public int draw { get; private set; }
        public int winning { get; private set; }
        public int remainGold { get; private set; }
        public bool isInitialized
        {
            // True only when a fill has happened on the current server date.
            get { return this.m_initialized && (this.m_updateTime.Date == ServerTime.Now.Date); }
        }

        private bool m_initialized;
        private DateTime m_updateTime;


        /// <summary>
        /// Marks the record initialized before the reply arrives. A nonzero error clears the mark
        /// and skips the callback, while success copies every field, stamps the time and then calls
        /// back.
        /// </summary>
        public void RequestInfo(System.Action callback)
        {
            this.m_initialized = true;
            GameNet.Request<NetEnterMatch>("enterMatch", null,
                (int error, NetEnterMatch data) =>
                {
                    if (error == 0)
                    {
                        this.ranking = data.GetRanking();
                        this.win = data.record.win;
                        this.lose = data.record.lose;
                        this.draw = data.record.draw;
                        this.winning = data.record.winning;
                        this.remainGold = data.remaingold;
                        this.m_initialized = true;
                        this.m_updateTime = ServerTime.Now;

                        if (callback != null) callback();
                    }
                    else
                    {
                        this.m_initialized = false;
                    }
                }, true);
        }

        /// <summary>
        /// Applies values the caller already has, with the same marking and time stamp as a
        /// successful request.
        /// </summary>
        public void UpdateInfo(int ranking, int win, int lose, int draw, int winning, int remainGold)
        {
            this.ranking = ranking;
            this.win = win;
            this.lose = lose;
            this.draw = draw;
            this.winning = winning;
            this.remainGold = remainGold;
            this.m_initialized = true;
            this.m_updateTime = ServerTime.Now;
        }
    }
}
