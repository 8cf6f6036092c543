/*
 * Turns a chart parsed by NoteReader into a read-only object for gameplay code. Each Create
 * overload builds a fresh reader and loads from a named bundle asset, from the bundle's default
 * asset or from a file path. On success it copies the reader's results into a new track; any
 * exception is logged and yields null. The track holds the reader's list, map and array
 * references, which survive the reader's disposal because Dispose only nulls the reader's own
 * fields. The constructor also picks the chart's main audio clip from its sound notes.
 */
using System;
using System.Collections.Generic;
using PriveRen.Notes;
using UnityEngine;

namespace PriveRen
{
public class NoteTrack
{
    /// <summary>
    /// Maps sample id to clip and is shared with the reader; ids whose clip failed to load are
    /// absent, so GetSound returns null for them.
    /// </summary>
    private Dictionary<int, AudioClip> m_soundMap;
    /// <summary>
    /// Per-key note counts indexed by the key's integer value, with one slot per NoteKeyType
    /// member.
    /// </summary>
    private int[] m_keyCount;

    private NoteTrack(NoteReader reader)
    {
        noteList = reader.noteList;
        tempoList = reader.tempoList;

        beatTime = reader.beatTime;
        noteCount = reader.noteCount;
        maxCombo = reader.maxCombo;
        playTime = reader.totalPlayTime;
        baseTempo = reader.baseTempo;
        minKey = reader.minKey;
        maxKey = reader.maxKey;
        timePerTune = reader.timePerTune;
        timePerGrid = reader.timePerGrid;
        halfPlayTime = reader.halfPlayTime;
        halfNoteTime = reader.halfNoteTime;
        halfNoteCount = reader.halfNoteCount;

        m_soundMap = reader.soundMap;
        m_keyCount = reader.keyCount;

        // noteList is already sorted by play time, so this takes the earliest sound note whose id
        // resolves to a loaded clip and remembers its start time.
        for (int i = 0; i < noteList.Count; i++)
        {
            if (noteList[i].isSound)
            {
                AudioClip clip = GetSound(noteList[i].soundID);
                if (clip != null)
                {
                    mainSoundClip = clip;
                    mainSoundTime = noteList[i].playTime;
                    break;
                }
            }
        }

        // A track without a main clip is still built; only an error is logged.
        if (mainSoundClip == null)
        {
            Debug.LogError("can not found audio clip");
        }
    }

    public int noteCount { get; private set; }

    public int maxCombo { get; private set; }

    public float playTime { get; private set; }

    public float beatTime { get; private set; }

    public float baseTempo { get; private set; }

    public float timePerTune { get; private set; }

    public float timePerGrid { get; private set; }

    public float halfPlayTime { get; private set; }

    public float halfNoteTime { get; private set; }

    public int halfNoteCount { get; private set; }

    public List<INote> noteList { get; private set; }

    public List<INote> tempoList { get; private set; }

    public NoteKeyType minKey { get; private set; }

    public NoteKeyType maxKey { get; private set; }

    /// <summary>
    /// Inclusive span between the underlying integers of the two enum values; the reader keeps
    /// minKey at KEY_1 and only raises maxKey from KEY_4, so the span covers at least KEY_1 through
    /// KEY_4.
    /// </summary>
    public int keyCount => maxKey - minKey + 1;

    public AudioClip mainSoundClip { get; private set; }

    public float mainSoundTime { get; private set; }

    public AudioClip GetSound(int soundID)
    {
        AudioClip result = null;
        m_soundMap.TryGetValue(soundID, out result);
        return result;
    }

    /// <summary>
    /// An index outside the per-key array throws IndexOutOfRangeException.
    /// </summary>
    public int GetKeyCount(int key)
    {
        return m_keyCount[key];
    }

    public int GetKeyCount(NoteKeyType key)
    {
        return GetKeyCount((int) key);
    }

    /// <summary>
    /// Returns null when loading throws (the exception is logged) or Load returns false; the using
    /// block disposes the reader only after the constructor has taken its references.
    /// </summary>
    public static NoteTrack Create(AssetBundle assetBundle, string filename, MirrorMode mirrorMode = MirrorMode.None)
    {
        NoteTrack noteTrack = null;
        try
        {
            using (var reader = new NoteReader())
            {
                if (reader.Load(assetBundle, filename, mirrorMode))
                    noteTrack = new NoteTrack(reader);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return noteTrack;
    }

    public static NoteTrack Create(AssetBundle assetBundle, MirrorMode mirrorMode = MirrorMode.None)
    {
        NoteTrack noteTrack = null;
        try
        {
            using (var reader = new NoteReader())
            {
                if (reader.Load(assetBundle, mirrorMode))
                    noteTrack = new NoteTrack(reader);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return noteTrack;
    }

    public static NoteTrack Create(string filePath, MirrorMode mirrorMode = MirrorMode.None)
    {
        NoteTrack noteTrack = null;
        try
        {
            using (var reader = new NoteReader())
            {
                if (reader.Load(filePath, mirrorMode))
                    noteTrack = new NoteTrack(reader);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return noteTrack;
    }
}
}
