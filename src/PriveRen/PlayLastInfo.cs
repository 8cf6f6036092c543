/*
 * A plain data holder with public fields and no behaviour; other code fills and reads it.
 */
using UnityEngine;


namespace PriveRen
{
    public class PlayLastInfo
    {
        public PlayLastInfo()
        {
        }

        public GameMode gameMode;

        public int musicID;
        public int noteID;
         
        public int campaignLevel;
         
        public bool isChallenge;

        public int festivalStageID;

        public Mission mission;

    }
}
