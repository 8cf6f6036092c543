/*
 * Holds the player's follow list and three newcomer lists (newly followed users, new followers and
 * new gift senders), and broadcasts their counts through static events. The follow list is cached
 * in GamePrefs under a stamp of user id and app version. Load wipes that cache when the device
 * changed or the stamp differs, then takes the list from memory, from the prefs cache or from a
 * getFollowingAll request, in that order. Follow and Unfollow change the lists only after the
 * server acknowledges. Network push events feed the follower and sender lists.
 */
using System;
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen
{
    public class UserCommunity
    {
        /// <summary>
        /// verKey stores the "uid_version" stamp and dataKey the serialized following list. Only
        /// the following list is persisted; the newcomer lists live in memory only.
        /// </summary>
        private const string verKey = "midalix_community_ver";
        private const string dataKey = "midalix_community_data";

        public bool isInitialized { get; private set; }

        public int newFollowingCount { get { return m_newFollowing.Count; } }

        public int newFollowerCount { get { return m_newFollowers.Count; } }

        public int newSenderCount { get { return m_newSenders.Count; } }

        /// <summary>
        /// Sum of the three newcomer lists. For example, 2 followed, 3 followers and 1 sender give
        /// 6.
        /// </summary>
        public int newTotalCount { get { return m_newFollowing.Count + m_newFollowers.Count + m_newSenders.Count; } }

        /// <summary>
        /// Builds a fresh array on each call, so callers cannot change the internal list through
        /// it.
        /// </summary>
        public int[] following { get { return  m_following.ToArray(); }}

        public int followCount { get { return m_following.Count; } }

        //---- public events ----------------

        public static event Action<int> onChangeFollowing;
        
        public static event Action<int> onChangeFollower;

        public static event Action<int> onChangeGift;

        /// <summary>
        /// Replaced outright by LoadData and RequestFollowingAll, so a reference held across a load
        /// points to the old list.
        /// </summary>
        private List<int> m_following = new List<int>();

        private List<int> m_newFollowing = new List<int>();

        private List<int> m_newFollowers = new List<int>();

        private List<int> m_newSenders = new List<int>();

        public UserCommunity()
        {
            // Subscribed here and removed only in the finalizer, so pushes keep updating this
            // instance's newcomer lists until then.
            GameNet.onEventAddFollower += OnNetEventAddFollower;
            GameNet.onEventRemoveFollower += OnNetEventRemoveFollower;
            GameNet.onEventGift += OnNetEventGift;
        }

        ~UserCommunity()
        {
            GameNet.onEventAddFollower -= OnNetEventAddFollower;
            GameNet.onEventRemoveFollower -= OnNetEventRemoveFollower;
            GameNet.onEventGift -= OnNetEventGift;
        }

        // newcomers

        public List<int> ToNewFollowingList()
        {
            // Returns a copy, so callers may modify the result freely.
            return new List<int>(m_newFollowing);
        }

        public List<int> ToNewFollowerList()
        {
            return new List<int>(m_newFollowers);
        }

        public List<int> ToNewSenderList()
        {
            return new List<int>(m_newSenders);
        }

        public bool isFollowing(int uid)
        {
            return m_following.Contains(uid);
        }

        public bool isNewFollowing(int uid)
        {
            return m_newFollowing.Contains(uid);
        }

        public bool isNewFollower(int uid)
        {
            return m_newFollowers.Contains(uid);
        }

        public bool isNewSender(int uid)
        {
            return m_newSenders.Contains(uid);
        }

        public void RemoveGift(int useruid)
        {
            // The event fires only if the sender was actually in the list.
            if (m_newSenders.Remove(useruid))
            {
                if (onChangeGift != null)
                {
                    onChangeGift(m_newSenders.Count);
                }
            }
        }

        public void ClearFollowingNewComers()
        {
            // The guard keeps listeners from being told 0 when nothing changed.
            if (m_newFollowing.Count > 0)
            {
                m_newFollowing.Clear();
                if (onChangeFollowing != null)
                {
                    onChangeFollowing(0);
                }
            }
        }

        public void ClearSenderNewComers()
        {
            if (m_newSenders.Count > 0)
            {
                m_newSenders.Clear();
                if (onChangeGift != null)
                {
                    onChangeGift(0);
                }
            }
        }

        public void ClearFollowerNewComers()
        {
            if (m_newFollowers.Count > 0)
            {
                m_newFollowers.Clear();
                if (onChangeFollower != null)
                {
                    onChangeFollower(0);
                }
            }
        }

        public void Follow(int uid, System.Action<bool> callback)
        {
            var param = new NetFollowing.Param();
            param.uid = uid;
            // The lists change only on SUCCESS, and the list is saved at once so the prefs cache
            // matches the server. The callback, if given, receives true exactly on SUCCESS.
            GameNet.Request<NetFollowing>("following", param, (error, data) =>
            {
                if (error == AckCode.SUCCESS)
                {
                    m_following.Add(uid);
                    m_newFollowing.Add(uid);
                    SaveData();

                    if (onChangeFollowing != null)
                    {
                        onChangeFollowing(m_newFollowing.Count);
                    }
                }

                if (callback != null)
                {
                    callback(error == AckCode.SUCCESS);
                }
            });
        }

        public void Unfollow(int uid, System.Action<bool> callback)
        {
            var param = new NetUnFollowing.Param();
            param.uid = uid;
            GameNet.Request<NetUnFollowing>("unfollowing", param, (error, data) =>
            {
                if (error == AckCode.SUCCESS)
                {
                    // Saves only when the uid was present, and fires onChangeFollowing only if the
                    // uid was among the new entries.
                    if (m_following.Remove(uid))
                    {
                        SaveData();
                    }
                    if (m_newFollowing.Remove(uid))
                    {
                        if (onChangeFollowing != null)
                        {
                            onChangeFollowing(m_newFollowing.Count);
                        }
                    }
                }

                if (callback != null)
                {
                    callback(error == AckCode.SUCCESS);
                }
            });
        }

        public void Create(LoginData loginData)
        {
            // Falls back to Me.uid when the login carries no profile.
            var uid = (loginData.profile != null) ? loginData.profile.uid : Me.uid;
            // Stamps the version key and writes the current following list, so the next Load with
            // the same uid and version is served from prefs.
            SetVerify(uid);
            SaveData();
            
            isInitialized = true;
        }

        public void Load(LoginData loginData, Action onComplete)
        {
            var uid = (loginData.profile != null) ? loginData.profile.uid : Me.uid;
            // A device change, or a stamp for another uid or app version, clears all lists,
            // rewrites the stamp and deletes the cache. Control then reaches RequestFollowingAll
            // below, because LoadData finds nothing.
            if (loginData.devicechange || ! isVerify(uid))
            {
                SetVerify(uid);

                isInitialized = false;
                m_following.Clear();
                m_newFollowing.Clear();
                m_newFollowers.Clear();
                m_newSenders.Clear();

                GamePrefs.DeleteKey(dataKey);
            }

            // Login newcomers are appended to the lists already held. Both counts are then
            // broadcast, even if the arrays were empty.
            if (loginData.newcomers != null)
            {
                for (int i=0; i<loginData.newcomers.followers.Length; ++i)
                {
                    m_newFollowers.Add(loginData.newcomers.followers[i]);
                }

                for (int i=0; i<loginData.newcomers.senders.Length; ++i)
                {
                    m_newSenders.Add(loginData.newcomers.senders[i]);
                }

                if (onChangeFollower != null)
                {
                    onChangeFollower(m_newFollowers.Count);
                }

                if (onChangeGift != null)
                {
                    onChangeGift(m_newSenders.Count);
                }
            }

            // If still initialized, nothing is reloaded. Otherwise the prefs cache is tried before
            // the network.
            if (isInitialized)
            {
                onComplete();
            }
            else if (LoadData())
            {
                isInitialized = true;
                onComplete();
            }
            else
            {
                isInitialized = false;
                // onComplete runs later, from the response callback.
                RequestFollowingAll(onComplete);
            }
        }

        private bool isVerify(int uid)
        {
            // The stamp joins the uid and the version string with an underscore, so uid 42 and
            // version V give "42_V".
            var verify = string.Format("{0}_{1}", uid, GameApp.version.ToString());
            var value = GamePrefs.GetString(verKey, string.Empty);
            return verify.Equals(value);
        }

        private void SetVerify(int uid)
        {
            var verify = string.Format("{0}_{1}", uid, GameApp.version.ToString());
            GamePrefs.SetString(verKey, verify);
        }

        private bool LoadData()
        {
            List<int> data = null;
            // A failed read deletes the key so a bad entry does not linger, and the caller then
            // fetches from the server.
            if (GamePrefs.GetObject<List<int>>(dataKey, out data))
            {
                m_following = data;
                return true;
            }
            else
            {
                GamePrefs.DeleteKey(dataKey);
            }
            return false;
        }

        private void SaveData()
        {
            GamePrefs.SetObject(dataKey, m_following);
        }

        private void RequestFollowingAll(Action onComplete)
        {
            GameNet.Request<NetGetFollowingAll>("getFollowingAll", null, (error, data) =>
            {
                if (error == AckCode.SUCCESS)
                {
                    // On failure the cache and the stamp are both deleted, so the next Load fails
                    // verification and retries the request. isInitialized is set either way, so
                    // the caller is not blocked.
                    m_following = new List<int>(data.users);
                    SaveData();
                }
                else
                {
                    m_following.Clear();
                    GamePrefs.DeleteKey(verKey);
                    GamePrefs.DeleteKey(dataKey);
                }

                isInitialized = true;

                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        private void OnNetEventAddFollower(NetEventAddFollower data)
        {
            // Repeated pushes for the same uid are ignored, so the count reflects distinct users.
            if (! m_newFollowers.Contains(data.uid))
            {
                m_newFollowers.Add(data.uid);
                if (onChangeFollower != null)
                {
                    onChangeFollower(m_newFollowers.Count);
                }
            }
        }

        private void OnNetEventRemoveFollower(NetEventRemoveFollower data)
        {
            // Only the new-follower list is affected; no full follower list is kept here.
            if (m_newFollowers.Remove(data.uid))
            {
                if (onChangeFollower != null)
                {
                    onChangeFollower(m_newFollowers.Count);
                }
            }
        }

        private void OnNetEventGift(NetEventStamp data)
        {
            // Same rule as followers: each sender is counted once until removed or cleared.
            if (! m_newSenders.Contains(data.uid))
            {
                m_newSenders.Add(data.uid);
                if (onChangeGift != null)
                {
                    onChangeGift(m_newSenders.Count);
                }
            }
        }

    }
}
