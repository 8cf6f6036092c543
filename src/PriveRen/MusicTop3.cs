/*
 * Caches the top three scores for each song chart, fetched from the server in batches per chart id
 * and kept current by live ranking events. A caller asks through RequestRanker. A cached list is
 * returned at once; otherwise the request is remembered in one shared callback slot, and whichever
 * of the chart's server reply or a live event for that song and chart comes first answers it; a
 * reply without the song's rows answers with the shared empty list. Name and nation
 * changes of the local player are patched into the cached entries, and a disconnect wipes all
 * cache and request state. The static constructor hooks these events the first time the class is
 * used.
 */
using System;
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen
{
    public static class MusicTop3
    {
        public class Ranker
        {
            /// <summary>
            /// A Ranker holds one leaderboard row. Its date is the local server-clock time at which
            /// the row was received, and it breaks ties between equal scores.
            /// </summary>
            public int score;
            public int uid;
            public string name;
            public string nation;
            public DateTime date;
        }
        struct MusicKey : IEquatable<MusicKey>
        {
            public int musicid;
            public int noteid;

            public MusicKey(int musicid, int noteid)
            {
                this.musicid = musicid;
                this.noteid = noteid;
            }

            /// <summary>
            /// Two keys are equal only when both the song id and the chart id match.
            /// </summary>
            public bool Equals(MusicKey other)
            {
                return musicid == other.musicid && noteid == other.noteid;
            }

            public int GetHashCode(MusicKey obj)
            {
                return musicid * 10 + noteid;
            }
        }
        private static Dictionary<MusicKey, List<Ranker>> s_top3 = new Dictionary<MusicKey, List<Ranker>>();
        private static CallBack s_callback = new CallBack();
        /// <summary>
        /// s_request holds chart ids whose fetch is still in flight and stops duplicate requests.
        /// s_loaded holds chart ids whose fetch succeeded, and RequestRanker and live events
        /// consult it.
        /// </summary>
        private static HashSet<int> s_request = new HashSet<int>();        //덮어씌우지를 않는다.
        private static HashSet<int> s_loaded = new HashSet<int>();        //덮어씌우지를 않는다.
        /// <summary>
        /// A single shared list is handed to callers whenever a loaded chart id has no entry for
        /// the song.
        /// </summary>
        private static List<Ranker> s_emptyList = new List<Ranker>();

        static MusicTop3()
        {
            Me.onChangeName += OnChangeMe;
            Me.onChangeNation += OnChangeMe;

            PriveRen.Network.GameNet.onDisconnect += OnNetDisconnect;
            PriveRen.Network.GameNet.onEventNewMusicRanking += OnEventMusicRanking;
        }

        public static int GetTopScore(int musicid, int noteid)
        {
            List<Ranker> ranklist = null;
            MusicKey key = new MusicKey(musicid, noteid);
            // The first entry is taken as the best score. Live events keep lists sorted this way,
            // while server batches keep the order received. With no cached list, the result is 0.
            if(s_top3.TryGetValue(key, out ranklist) && ranklist.Count > 0)
            {
                return ranklist[0].score;
            }
            return 0;
        }

        public static void CancelRequest(Action<List<Ranker>> callback)
        {
            // The slot is cleared only when the pending callback equals the one given, so a cancel
            // from an older caller does not drop a newer request.
            if(s_callback.callback == callback)
            {
                s_callback.Clear();
            }
        }

        public static void RequestRanker(int musicid, int noteid, Action<List<Ranker>> callback)
        {
            // Loaded state is tracked per chart id, not per song. Once a chart id's batch has
            // arrived, any song with that chart id is answered synchronously from the cache or
            // with the shared empty list.
            if (s_loaded.Contains(noteid))
            {
                s_callback.Clear();
                if (callback != null)
                {
                    var key = new MusicKey(musicid, noteid);
                    List<Ranker> ranklist = null;
                    if (s_top3.TryGetValue(key, out ranklist))
                    {
                        callback(ranklist);
                    }
                    else
                    {
                        callback(s_emptyList);
                    }
                }
            }
            else
            {
                // Only one callback can be pending, so this overwrites and drops any earlier
                // caller. If a fetch for this chart id is already in flight, RequestTop3 returns
                // early and the reply answers this newer caller.
                s_callback.musicid = musicid;
                s_callback.noteid = noteid;
                s_callback.callback = callback;
                RequestTop3(noteid);
            }
        }

        private static void RequestTop3(int noteid)
        {
            if (s_request.Contains(noteid)) return;

            var p = new NetGetMusicTop3.Param();
            p.noteid = noteid;
            s_request.Add(noteid);
            PriveRen.Network.GameNet.Request<NetGetMusicTop3>("getMusicTop3", p,
                delegate (int error, NetGetMusicTop3 data)
                {
                    // The in-flight mark is removed even on error. A failed chart id is never
                    // marked loaded, so the next RequestRanker call fetches it again.
                    s_request.Remove(noteid);
                    if (error == 0)
                    {
                        s_loaded.Add(noteid);
                        UpdateMusicTop3(noteid, data);
                        if (s_callback.musicid != 0 && s_callback.noteid == noteid)
                        {
                            var pending = s_callback.callback;
                            s_callback.Clear();
                            if (pending != null) pending(s_emptyList);
                        }
                    }
                }, false
                );
        }

        private static void UpdateMusicTop3(int noteid, NetGetMusicTop3 data)
        {
            // Each users[i] is one song's rows, and each row is [songId, score, uid, name,
            // nation]. The song id is read from the row's first entry.
            for (int i = 0; i < data.users.Length; i++)
            {
                if (data.users[i].Length > 0)
                {
                    int musicid = int.Parse(data.users[i][0][0]);
                    var key = new MusicKey(musicid, noteid);
                    List<Ranker> ranklist = null;
                    if (!s_top3.TryGetValue(key, out ranklist))
                    {
                        ranklist = new List<Ranker>(3);
                        s_top3.Add(key, ranklist);
                    }
                    for (int j = 0; j < data.users[i].Length; j++)
                    {
                        Ranker ranker = null;
                        // Existing Ranker objects are updated in place by position. If the server
                        // sends fewer rows than are cached, the extra old entries stay as they
                        // were.
                        if (j < ranklist.Count)
                        {
                            ranker = ranklist[j];
                        }
                        else
                        {
                            ranker = new Ranker();
                            ranklist.Add(ranker);
                        }
                        ranker.score = int.Parse(data.users[i][j][1]);
                        ranker.uid = int.Parse(data.users[i][j][2]);
                        ranker.name = data.users[i][j][3];
                        ranker.nation = data.users[i][j][4];
                        ranker.date = ServerTime.Now;
                    }
                    // Both the song id and the chart id are compared with the pending slot. The
                    // callback runs once and is then cleared.
                    if(s_callback.musicid == musicid && s_callback.noteid == noteid)
                    {
                        s_callback.musicid = 0;
                        s_callback.noteid = 0;
                        if (s_callback.callback != null) { 
                            s_callback.callback(ranklist);
                            s_callback.callback = null;
                        }
                    }
                }
            }
        }

        private static void OnNetDisconnect()
        {
            // Clearing all state means every chart is fetched again after reconnecting.
            s_request.Clear();
            s_loaded.Clear();
            s_top3.Clear();
            s_callback.Clear();
        }

        private static void OnChangeMe()
        {
            var enumerator = s_top3.GetEnumerator();
            while(enumerator.MoveNext())
            {
                var ranklist = enumerator.Current.Value;
                for(int i = 0; i < ranklist.Count; i++)
                {
                    // Only the first entry with the local uid in each list is updated.
                    if(ranklist[i].uid == Me.uid)
                    {
                        ranklist[i].name = Me.name;
                        ranklist[i].nation = Me.nation;
                        break;
                    }
                }
            }
        }

        private static void OnEventMusicRanking(NetEventNewMusicRanking data)
        {
            var key = new MusicKey(data.musicid, data.noteid);
            List<Ranker> ranklist = null;
            if (s_top3.TryGetValue(key, out ranklist))
            {
                // An existing row for the same player is removed and reused, so a player never
                // appears twice in one list.
                var ranker = ranklist.Find((item) => { return item.uid == data.uid; });
                if (ranker != null)
                {
                    ranklist.Remove(ranker);
                }
                else
                {
                    ranker = new Ranker();
                }
                ranker.score = data.score;
                ranker.uid = data.uid;
                ranker.name = data.name;
                ranker.nation = data.nation;
                ranker.date = ServerTime.Now;
                ranklist.Add(ranker);
                // The list is sorted by score in descending order, with the newer row first on
                // ties, then cut to three. For example, scores 900, 800 and 700 plus a new 850
                // become 900, 850 and 800, and 700 is dropped.
                ranklist.Sort((Ranker x, Ranker y) => 
                    { return x.score == y.score ? y.date.CompareTo(x.date) : y.score.CompareTo(x.score); }
                );
                while (ranklist.Count > 3)
                {
                    ranklist.RemoveAt(3);
                }
                if (s_callback.musicid == data.musicid && s_callback.noteid == data.noteid)
                {
                    s_callback.musicid = 0;
                    s_callback.noteid = 0;
                    if (s_callback.callback != null)
                    {
                        s_callback.callback(ranklist);
                        s_callback.callback = null;
                    }
                }
            }
            else if(s_loaded.Contains(data.noteid))
            {
                var ranker = new Ranker();
                ranker.score = data.score;
                ranker.uid = data.uid;
                ranker.name = data.name;
                ranker.nation = data.nation;
                ranker.date = ServerTime.Now;

                ranklist = new List<Ranker>(3);
                ranklist.Add(ranker);
                s_top3.Add(key, ranklist);
                if (s_callback.musicid == data.musicid && s_callback.noteid == data.noteid)
                {
                    s_callback.musicid = 0;
                    s_callback.noteid = 0;
                    if (s_callback.callback != null)
                    {
                        s_callback.callback(ranklist);
                        s_callback.callback = null;
                    }
                }
            }
        }

        /// <summary>
        /// CallBack is a value type held in a static field, so Clear and field writes through
        /// s_callback change the stored slot directly. A song id of 0 marks the slot as empty.
        /// </summary>
        struct CallBack
        {
            public int musicid;
            public int noteid;
            public Action<List<Ranker>> callback;
            public void Clear()
            {
                musicid = 0;
                noteid = 0;
                callback = null;
            }
        }
    }
}
