/*
 * A tempo change placed in a chart at a play time. Besides its id and play time it stores only the
 * new tempo. It is neither a playable note nor a sound, has no key, direction, sound, length or
 * link, and ignores attempts to set duel data. Like the other note kinds, it sorts by play time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PriveRen.Notes
{
    public class TempoNote : INote, System.IComparable<INote>
    {
        //.........................................................
        public TempoNote()
        {
        }

        //.........................................................
        public TempoNote(int id, float playTime, float tempo)
        {
            this.id = id;
            this.playTime = playTime;
            // Unlike in the other note kinds, tempo has a public setter here, so it can also be
            // changed after construction.
            this.tempo = tempo;
        }
         
        //.........................................................
        public int id
        { get; set; }
        public NoteType type
        { get { return NoteType.TEMPO; } }

        public NoteKeyType key
        { get { return NoteKeyType.NONE; } }
        public NoteDirectionMode dir
        { get { return NoteDirectionMode.NONE; } }

        public int eventID
        { get { return 0; } }
        public int soundID
        { get { return 0; } }
        public int duelID
        { get { return 0; } set { } }

        public float tempo
        { get; set; }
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

        public bool isDuel { get { return false; } set { } }
         
        public bool isNote
        { get { return false; } }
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
            // Two entries with equal play times compare as 0, so a tempo change and a note at the
            // same time have no fixed order between them.
            return this.playTime.CompareTo(obj.playTime);
        }
         
    }
}
