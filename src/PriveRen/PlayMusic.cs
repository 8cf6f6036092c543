/*
 * Pairs a piece of music with one of its note charts, plus an optional note track. The
 * constructors differ only in how the chart is found: by mode, passed in directly, or looked up
 * from ids through Music.Find and GetNote. When the music is missing the chart is null, and the id
 * properties then return 0 instead of throwing.
 */
using UnityEngine;

namespace PriveRen
{
    public class PlayMusic
    {
        //.........................................................
        public PlayMusic()
        {
            this.music = null;
            this.note = null;
            this.noteTrack = null;
        }

        //.........................................................
        public PlayMusic( Music music, MusicMode mode)
        {
            this.music = music;
            this.note = music != null ? music.GetNote(mode) : null;
            this.noteTrack = null;
        }

        //.........................................................
        public PlayMusic(Music music, Note note)
        {
            this.music = music;
            this.note = note;
            this.noteTrack = null;
        }

        //.........................................................
        public PlayMusic(int musicid, int noteid)
        {
            this.music = Music.Find(musicid);
            this.note = music!= null ? music.GetNote(noteid) : null;
            this.noteTrack = null;
        }

        //.........................................................
        public Music music
        {
            get; private set;
        }

        //.........................................................
        public Note note
        {
            get; private set;
        }

        //.........................................................
        public NoteTrack noteTrack
        {
            get;
            set;
        }

        //.........................................................
        public int musicid
        {
            get
            {
                return music != null ? music.id : 0;
            }

        }

        //.........................................................
        public int noteid
        {
            get
            {
                return note != null ? note.noteid : 0;
            }
        }

        //.........................................................
        public MusicMode mode
        {
            get
            {
                // The mode is the note id cast to MusicMode, so it only makes sense where note ids
                // line up with MusicMode values; with no note it is (MusicMode)0.
                return (MusicMode)noteid;
            }
        }


        //.........................................................
        public bool Equals( PlayMusic other)
        {
            // Compares music and note with ==, and other must not be null.
            return this.music == other.music && this.note == other.note;
        }

    }
}
