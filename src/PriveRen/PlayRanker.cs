/*
 * A plain data holder for one ranking entry, with get/set properties, no checks and no logic of
 * its own; other code fills and reads it, and isMe marks the entry that belongs to the local user.
 */
using UnityEngine;

namespace PriveRen
{
    public class PlayRanker
    {
        //.........................................................
        public PlayRanker()
        {
        }

        //.........................................................
        public bool isMe
        {
            get; set;
        }

        //.........................................................
        public int uid
        {
            get; set;
        }

        //.........................................................
        public int ranking
        {
            get; set;
        }

        //.........................................................
        public string nickname
        {
            get; set;
        }
        
        //.........................................................
        public string image
        {
            get;set; 
        }

        //.........................................................
        public PriveRen.Replay.ReplayData replayData
        {
            get; set;
        }

    }
}
