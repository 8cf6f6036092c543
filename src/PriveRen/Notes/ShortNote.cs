/*
 * A short note in a chart: a single timed press with a key, a direction and a sound to play. It
 * stores only the id, key, direction, sound id, duel id, play time and duel flag. Every other
 * INote member returns a fixed value, so the note has no length, tempo, event, link or combo
 * times, and it ends at the moment it plays. Notes compare by play time, so a list of them sorts
 * into play order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PriveRen.Notes
{
    public class ShortNote : INote, System.IComparable<INote>
    {
        //.........................................................
        public  ShortNote()
        {
        }

        //.........................................................
        public ShortNote(int id, float playTime, 
            NoteKeyType iKey, NoteDirectionMode dir, int soundID)
        {
            // Each parameter has the same name as a property, so this. picks the property; duelID
            // and isDuel are not set here and keep their defaults of 0 and false.
            this.id = id;
            this.playTime = playTime;
            this.key = iKey;
            this.dir = dir;
            this.soundID = soundID;
        }

        //.........................................................
        public int id
        { get; set; }
        public NoteType type
        { get { return NoteType.SHORT; } }

        public NoteKeyType key
        { get; set; }
        public NoteDirectionMode dir
        { get; set; }

        public int eventID
        { get { return 0; } }
        public int soundID
        { get; set; }
        public int duelID
        { get; set; }

        public float tempo
        { get { return 0f; } }
        public float playTime
        { get; set; }
        public float longTime
        { get { return 0f; } }

        public float endTime
        { get { return playTime; } }
        public NoteLink link
        { get { return null; } }
        public List<float> comboTimes
        { get { return null; } }

        public bool isDuel { get; set; }
         
        public bool isNote
        { get { return true; } }
        public bool isLong
        { get { return false; } }
        public bool isLink
        { get { return false; } }
        public bool isAdjacentLink
        { get { return false; } }
        public bool isSound
        { get { return false; } }
         
         
        //.........................................................
        public int CompareTo(INote obj)
        {
            // Returns a negative, zero or positive number when this note plays before, with or
            // after obj; obj must not be null, since its playTime is read directly.
            return this.playTime.CompareTo(obj.playTime);
        }
    }
}
