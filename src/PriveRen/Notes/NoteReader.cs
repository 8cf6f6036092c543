/*
 * Parses a binary chart (identity XNOT, version 3.0 or the older 2.0) into a sorted note list, a
 * tempo list, a sound-clip map and timing totals. Each public Load overload obtains the bytes,
 * from an asset bundle or from a file URL, and funnels them into Load(BinaryReader). That method
 * reads the header and then one block per track: tempo entries are buffered and converted when the
 * note track arrives, sound entries become sound notes, effect entries are skipped, and note
 * entries become event, link, long or short notes. The sound table after the tracks is resolved to
 * AudioClips. The list is then sorted, and a second pass fills combo ticks, adjacency, duel pairs
 * and counts. Lists and counters are only ever appended to, so a second Load on one instance adds
 * to the first one's results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace PriveRen.Notes
{
#region XNOTE file information
/// <summary>
/// Fixed file header: 4 identity bytes, 2 version bytes (major, minor) and the track count.
/// </summary>
internal struct S_NOTEREADER_HEADER
{
    public byte[] identity;
    public byte[] version;
    public byte nModes;

    public void Read(BinaryReader reader)
    {
        identity = reader.ReadBytes(4);
        version = reader.ReadBytes(2);
        nModes = reader.ReadByte();
        // Three length-prefixed blocks and one trailing byte are read only to skip past them.
        for (int i = 0; i < 3; i++)
        {
            byte len = reader.ReadByte();
            if (len > 0)
            {
                reader.ReadBytes(len);
            }
        }
        reader.ReadByte();
    }
}

/// <summary>
/// Raw tempo change as a tune index plus a fractional grid, held until the note track supplies the
/// seconds per tune needed to turn it into a TempoNote.
/// </summary>
internal class Tempo
{
    public Tempo(int tune, float grid, float tempo)
    {
        this.tune = tune;
        this.grid = grid;
        this.tempo = tempo;
    }

    public int tune { get; private set; }
    public float grid { get; private set; }
    public float tempo { get; private set; }
}

/// <summary>
/// One chart entry, 16 bytes in both versions. The old layout stores the link as a 2-byte value
/// truncated to a byte and has no direction byte; the new layout stores link and direction as one
/// byte each. nData is a sound or event id, and fTempo is a tempo in tempo tracks but a length in
/// tunes in note tracks.
/// </summary>
internal struct S_NOTEREADER_NOTEINFO
{
    public byte iType;
    public short nTune;
    public float fGrid;
    public byte iKey;
    public short nData;
    public byte iLink;
    public byte iDir;
    public float fTempo;

    public void Read(BinaryReader reader, bool bOldVersion)
    {
        iType = reader.ReadByte();
        nTune = reader.ReadInt16();
        fGrid = reader.ReadSingle();
        iKey = reader.ReadByte();
        nData = reader.ReadInt16();
        if (bOldVersion)
        {
            iLink = (byte) reader.ReadInt16();
            iDir = 0;
        } else
        {
            iLink = reader.ReadByte();
            iDir = reader.ReadByte();
        }
        fTempo = reader.ReadSingle();
    }
}

/// <summary>
/// 16-byte per-track header; nBeat1 and fTempo set the seconds per tune, and nNoteCount is the
/// number of entries that follow it.
/// </summary>
internal struct S_NOTEREADER_TRACKINFO
{
    public byte iType;
    public byte nPlayer;
    public byte nKey;
    public byte nTune;
    public byte nNote;
    public byte iDifficult;
    public byte nBeat1;
    public byte nBeat2;
    public float fTempo;
    public int nNoteCount;

    public void Read(BinaryReader reader)
    {
        iType = reader.ReadByte();
        nPlayer = reader.ReadByte();
        nKey = reader.ReadByte();
        nTune = reader.ReadByte();
        nNote = reader.ReadByte();
        iDifficult = reader.ReadByte();
        nBeat1 = reader.ReadByte();
        nBeat2 = reader.ReadByte();
        fTempo = reader.ReadSingle();
        nNoteCount = reader.ReadInt32();
    }
}
#endregion

/// <summary>
/// Non-playable timed event; isNote is false, so the counting pass skips it, and its duel setters
/// discard any value.
/// </summary>
public class EventNote : INote, IComparable<INote>
{
    public EventNote()
    {
    }

    public EventNote(int id, float playTime, int eventID)
    {
        this.id = id;
        this.playTime = playTime;
        this.eventID = eventID;
    }

    public int id { get; set; }

    public NoteType type => NoteType.EVENT;

    public NoteKeyType key => NoteKeyType.NONE;

    public NoteDirectionMode dir => NoteDirectionMode.NONE;

    public int eventID { get; set; }

    public int soundID { get; } = 0;

    public int duelID { get { return 0; } set { } }

    public float tempo { get; } = 0f;

    public float playTime { get; set; }
    public float longTime { get; } = 0f;
    public float endTime => playTime;

    public NoteLink link { get; } = null;

    public List<float> comboTimes { get; } = null;

    public bool isDuel { get { return false; } set { } }

    public bool isNote { get; } = false;

    public bool isLong { get; } = false;

    public bool isLink { get; } = false;

    public bool isAdjacentLink { get; } = false;

    public bool isSound { get; } = false;

    public int CompareTo(INote obj)
    {
        return playTime.CompareTo(obj.playTime);
    }
}

/// <summary>
/// Head of a link chain; NoteReader's final pass fills endTime and comboTimes, and sets
/// isAdjacentLink when a later note on the same key starts within two grids of endTime.
/// </summary>
public class LinkNote : INote, IComparable<INote>
{
    private List<float> m_comboTimes = new List<float>();

    public LinkNote()
    {
    }

    public LinkNote(int id, float playTime, NoteKeyType iKey, int soundID, NoteLink nextLink)
    {
        this.id = id;
        this.playTime = playTime;
        key = iKey;
        this.soundID = soundID;
        link = nextLink;
    }

    public int id { get; set; }
    public NoteType type => NoteType.LINK;
    public NoteKeyType key { get; set; }
    public NoteDirectionMode dir { get; } = NoteDirectionMode.NONE;
    public int eventID { get; } = 0;
    public int soundID { get; set; }
    public int duelID { get; set; }
    public float tempo { get; } = 0f;
    public float playTime { get; set; }
    public float longTime { get; } = 0f;
    public float endTime { get; set; }
    public NoteLink link { get; set; }
    public List<float> comboTimes => m_comboTimes;
    public bool isDuel { get; set; } = false;
    public bool isNote { get; } = true;
    public bool isLong { get; } = false;
    public bool isLink { get; } = true;
    public bool isAdjacentLink { get; set; }
    public bool isSound { get; } = false;

    public int CompareTo(INote obj)
    {
        return playTime.CompareTo(obj.playTime);
    }
}

/// <summary>
/// Held note whose endTime is longTime, an absolute time that the final pass shortens by one grid
/// and samples into comboTimes.
/// </summary>
public class LongNote : INote, IComparable<INote>
{
    private List<float> m_comboTimes = new List<float>();

    public LongNote()
    {
    }

    public LongNote(int id, float playTime, NoteKeyType iKey, int soundID, float longTime)
    {
        this.id = id;
        this.playTime = playTime;
        key = iKey;
        this.soundID = soundID;
        this.longTime = longTime;
    }

    public int id { get; set; }
    public NoteType type => NoteType.LONG;
    public NoteKeyType key { get; set; }
    public NoteDirectionMode dir { get; } = NoteDirectionMode.NONE;
    public int eventID { get; } = 0;
    public int soundID { get; set; }
    public int duelID { get; set; }
    public float tempo { get; } = 0f;
    public float playTime { get; set; }
    public float longTime { get; set; }
    public float endTime => longTime;
    public NoteLink link { get; } = null;
    public List<float> comboTimes => m_comboTimes;
    public bool isDuel { get; set; } = false;
    public bool isNote { get; } = true;
    public bool isLong { get; } = true;
    public bool isLink { get; } = false;
    public bool isAdjacentLink { get; } = false;
    public bool isSound { get; } = false;

    public int CompareTo(INote obj)
    {
        return playTime.CompareTo(obj.playTime);
    }
}

public class NoteReader : IDisposable
{
    /// <summary>
    /// The accepted versions are 3.0 and 2.0; the minor values and TRACK_TYPE_SOUND have no
    /// initializer and so are 0.
    /// </summary>
    private readonly int NOTE_FILE_OLD_VERSION_MAJOR = 2;
    private readonly int NOTE_FILE_OLD_VERSION_MINOR;
    private readonly int NOTE_FILE_VERSION_MAJOR = 3;
    private readonly int NOTE_FILE_VERSION_MINOR;
    private readonly int TRACK_TYPE_NOTE = 1;
    private readonly int TRACK_TYPE_SOUND;
    private readonly int TRACK_TYPE_TEMPO = 2;
    private readonly int TRACK_TYPE_EFFECT = 3;
    
    /// <summary>
    /// minKey is fixed at KEY_1 and maxKey starts at KEY_4; Load only raises maxKey.
    /// </summary>
    public NoteReader()
    {
        minKey = NoteKeyType.KEY_1;
        maxKey = NoteKeyType.KEY_4;
        int count = Enum.GetValues(typeof(NoteKeyType)).Length;
        m_keyCount = new int[count];
    }

    public bool isOldVersion { get; private set; }

    public float beatTime { get; private set; }

    public float totalPlayTime { get; private set; }

    public float baseTempo { get; private set; }

    public float timePerTune { get; private set; }

    public float timePerGrid { get; private set; }

    public float halfNoteTime { get; private set; }

    public float halfPlayTime { get; private set; }

    public int halfNoteCount { get; private set; }

    public INote lastNote { get; private set; }

    public int noteCount { get; private set; }

    public int maxCombo { get; private set; }

    public bool isValid { get; private set; }

    public List<INote> noteList = new List<INote>();

    public List<INote> tempoList = new List<INote>();

    public Dictionary<int, AudioClip> soundMap = new Dictionary<int, AudioClip>();

    public NoteKeyType minKey { get; private set; }

    public NoteKeyType maxKey { get; private set; }

    public int[] keyCount => m_keyCount;

    /// <summary>
    /// Throws instead of returning false when the bundle or name is missing or the asset is not a
    /// TextAsset; storing the bundle makes the sound table load its clips from that bundle.
    /// </summary>
    public bool Load(AssetBundle assetBundle, string filename, MirrorMode mirrorMode = MirrorMode.None)
    {
        isValid = false;
        m_mirrorMode = mirrorMode;
        if (assetBundle == null || string.IsNullOrEmpty(filename))
        {
            throw new Exception("assetBundle is null");
        }

        TextAsset textAsset = assetBundle.LoadAsset(filename, typeof(TextAsset)) as TextAsset;
        if (textAsset != null)
        {
            m_assetBundle = assetBundle;
            return Load(textAsset.bytes);
        } else
        {
            throw new Exception("textAsset is null in assetBundle");
        }
    }

    public bool Load(AssetBundle assetBundle, MirrorMode mirrorMode = MirrorMode.None)
    {
        isValid = false;
        m_mirrorMode = mirrorMode;
        // Uses the asset named xnt as the chart.
        TextAsset textAsset = assetBundle.LoadAsset("xnt", typeof(TextAsset)) as TextAsset;
        if (textAsset != null)
        {
            m_assetBundle = assetBundle;
            return Load(textAsset.bytes);
        } else
        {
            throw new Exception("textAsset is null in assetBundle");
        }
    }

    public bool Load(string fileName, MirrorMode mirrorMode = MirrorMode.None)
    {
        isValid = false;
        m_mirrorMode = mirrorMode;
        FileInfo fileInfo = new FileInfo(fileName);
        string path = "file://" + fileName;
        m_soundPath = "file://" + fileInfo.DirectoryName + '/';
        var www = new WWW(path);
        while (!www.isDone)
        {
        }

        if (string.IsNullOrEmpty(www.error))
        {
            return Load(www.bytes);
        } else
        {
            throw new Exception(www.error);
        }
    }

    /// <summary>
    /// Null or empty input throws; otherwise the bytes are wrapped in a stream whose reader is
    /// disposed after parsing.
    /// </summary>
    private bool Load(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            throw new Exception("bytes is null");
        }

        using (MemoryStream ms = new MemoryStream(bytes))
        {
            using (BinaryReader reader = new BinaryReader(ms))
            {
                return Load(reader);
            }
        }
    }

    private bool Load(BinaryReader reader)
    {
        // File Header
        S_NOTEREADER_HEADER header;
        header = new S_NOTEREADER_HEADER();
        header.Read(reader);
        // The identity must be the ASCII letters X, N, O, T.
        if (header.identity[0] != 'X' ||
            header.identity[1] != 'N' ||
            header.identity[2] != 'O' ||
            header.identity[3] != 'T')
        {
            throw new Exception("dismatch xnot");
        }

        // 3.0 is the current layout; 2.0 sets isOldVersion, which changes how note entries are
        // parsed and how keys are numbered.
        if (header.version[0] != NOTE_FILE_VERSION_MAJOR || header.version[1] != NOTE_FILE_VERSION_MINOR)
        {
            if (header.version[0] != NOTE_FILE_OLD_VERSION_MAJOR || header.version[1] != NOTE_FILE_OLD_VERSION_MINOR)
            {
                throw new Exception("dismatch version");
            }

            isOldVersion = true;
        }

        // Track Info
        S_NOTEREADER_TRACKINFO track;
        track = new S_NOTEREADER_TRACKINFO();
        S_NOTEREADER_NOTEINFO note;
        note = new S_NOTEREADER_NOTEINFO();
        // Local buffer of raw tempos, separate from the public tempoList field that receives the
        // converted TempoNotes.
        var tempoList = new List<Tempo>();
        timePerGrid = 0f;
        float decideTime = 0f;
        var noteIndex = 0;
        // Tracks are read strictly in file order; the tempo track must come before the note track,
        // because buffered tempos are converted only when the note track is reached.
        for (int i = 0; i < header.nModes; i++)
        {
            track.Read(reader);
            // Recomputed for each track header. Example: nBeat1 of 4 at fTempo 120 gives 4 * 0.5 =
            // 2 seconds per tune, so an entry at tune 3, grid 0.5 lands at 2 * 3.5 = 7 seconds.
            timePerTune = track.nBeat1 * (60f / track.fTempo);
            if (track.iType == TRACK_TYPE_TEMPO)
            {
                for (int j = 0; j < track.nNoteCount; j++)
                {
                    note.Read(reader, isOldVersion);
                    tempoList.Add(new Tempo(note.nTune, note.fGrid, note.fTempo));
                }
            } else if (track.iType == TRACK_TYPE_SOUND)
            {
                for (int j = 0; j < track.nNoteCount; j++)
                {
                    note.Read(reader, isOldVersion);
                    // Only entries of type 0 become sound notes; nData is the sound id that is
                    // later looked up in the sound map.
                    if (note.iType != 0)
                    {
                        continue;
                    }

                    decideTime = timePerTune * (note.nTune + note.fGrid);
                    this.noteList.Add(new SoundNote(0, decideTime, (int) note.nData));
                }
            } else if (track.iType == TRACK_TYPE_EFFECT)
            {
                // Effect entries are read only to move the stream to the next track.
                for (int j = 0; j < track.nNoteCount; j++)
                {
                    note.Read(reader, isOldVersion);
                }
            } else if (track.iType == TRACK_TYPE_NOTE)
            {
                // timePerGrid is a quarter of a beat: 60/120/4 = 0.125 s at tempo 120. beatTime is
                // timePerTune / nBeat1, which is 0.5 s for 4 beats in a 2-second tune.
                baseTempo = track.fTempo;
                timePerGrid = 60f / track.fTempo / 4;
                beatTime = timePerTune * (1f / track.nBeat1);
                // Tolerance used to match a link entry to an open tail on the same key.
                float halfGridTime = timePerGrid * 0.5f;

                for (int j = 0; j < tempoList.Count; j++)
                {
                    decideTime = timePerTune * (tempoList[j].tune + tempoList[j].grid);
                    this.tempoList.Add(new TempoNote(0, decideTime, tempoList[j].tempo));
                }

                for (int j = 0; j < track.nNoteCount; j++)
                {
                    note.Read(reader, isOldVersion);
                    decideTime = timePerTune * (note.nTune + note.fGrid);
                    // Entries with a non-zero type become events carrying nData and take no note
                    // index.
                    if (note.iType != 0)
                    {
                        this.noteList.Add(new EventNote(0, decideTime, (int) note.nData));
                        continue;
                    }

                    NoteKeyType iKey = (NoteKeyType) note.iKey;
                    // Old charts number keys differently: 1-4 shift to 3-6, 5 and 6 wrap to 1 and
                    // 2, 8 stays, and anything else, including 7, becomes NONE.
                    if (isOldVersion)
                    {
                        switch (iKey)
                        {
                        case NoteKeyType.KEY_1:
                            iKey = NoteKeyType.KEY_3;
                            break;
                        case NoteKeyType.KEY_2:
                            iKey = NoteKeyType.KEY_4;
                            break;
                        case NoteKeyType.KEY_3:
                            iKey = NoteKeyType.KEY_5;
                            break;
                        case NoteKeyType.KEY_4:
                            iKey = NoteKeyType.KEY_6;
                            break;
                        case NoteKeyType.KEY_5:
                            iKey = NoteKeyType.KEY_1;
                            break;
                        case NoteKeyType.KEY_6:
                            iKey = NoteKeyType.KEY_2;
                            break;
                        case NoteKeyType.KEY_8:
                            iKey = NoteKeyType.KEY_8;
                            break;
                        default:
                            iKey = NoteKeyType.NONE;
                            break;
                        }
                    }

                    // KEY_8 entries are timing markers, not notes: the first sets halfNoteTime,
                    // the second sets halfPlayTime and a third throws. A first marker at time 0
                    // leaves halfNoteTime at 0, so the next marker fills halfNoteTime again.
                    // Markers are never counted or added to the list.
                    if (iKey == NoteKeyType.KEY_8)
                    {
                        if (halfPlayTime > 0)
                        {
                            throw new Exception($"Invalid note key : {iKey}");
                        }

                        if (halfNoteTime > 0)
                        {
                            halfPlayTime = decideTime;
                        } else
                        {
                            halfNoteTime = decideTime;
                        }
                    } else
                    {
                        // Mirroring happens before the range check and the count, so maxKey and
                        // the per-key counts reflect mirrored lanes.
                        if (m_mirrorMode != 0)
                        {
                            iKey = GetMirrorKey(iKey);
                        }

                        if (iKey < NoteKeyType.KEY_1 || iKey > NoteKeyType.KEY_7)
                        {
                            throw new Exception($"Invalid note key : {iKey}");
                        }

                        if (iKey > maxKey)
                            maxKey = iKey;

                        m_keyCount[(int) iKey]++;

                        // A non-zero link value starts or extends a chain; m_linkNotes holds the
                        // newest segment of each open chain.
                        if (note.iLink != 0)
                        {
                            // Link 연결키
                            float endTime = 0f;
                            // Tails more than one tune before this entry can no longer be
                            // extended, so they are dropped.
                            m_linkNotes.RemoveAll((NoteLink item) => item.playTime < decideTime - timePerTune);
                            NoteLink noteLink =
                                m_linkNotes.Find((NoteLink item) => item.key == iKey &&
                                                     Mathf.Abs(item.playTime - decideTime) < halfGridTime);
                            // fTempo is the segment length in tunes, and zero means one grid.
                            // Example with timePerTune 2 and timePerGrid 0.125: an entry at tune
                            // 1, grid 0.25 with length 0.5 runs from 2.5 to 3.5 s, and with length
                            // 0 it ends at 2.625 s.
                            if (note.fTempo == 0)
                            {
                                note.fTempo = timePerGrid;
                                endTime = timePerTune * (note.nTune + note.fGrid) + timePerGrid;
                            } else
                            {
                                endTime = timePerTune * (note.nTune + note.fGrid + note.fTempo);
                            }

                            // Continuation: the matched tail moves to this entry's time and gains
                            // a new segment at endTime, which replaces it as the chain's open end;
                            // no new note is added.
                            if (noteLink != null)
                            {
                                noteLink.nextLink = new NoteLink(endTime, iKey, note.iLink, m_mirrorMode);
                                noteLink.playTime = decideTime;
                                m_linkNotes.Remove(noteLink);
                                m_linkNotes.Add(noteLink.nextLink);
                            } else
                            {
                                // No open tail matched, so a new chain starts: a head at the
                                // entry's time, a first segment at endTime, and a LinkNote that
                                // takes the next note index.
                                NoteLink link = new NoteLink(decideTime, iKey);
                                link.nextLink = new NoteLink(endTime, iKey, note.iLink, m_mirrorMode);
                                m_linkNotes.Add(link.nextLink);
                                this.noteList.Add(new LinkNote(noteIndex++, decideTime, iKey, (int) note.nData, link));
                            }
                        } else if (note.fTempo > 0)
                        {
                            // 롱노트
                            float longTime = timePerTune * (note.nTune + note.fGrid + note.fTempo);
                            // Long notes store their absolute end time, timePerTune * (tune + grid
                            // + length).
                            this.noteList.Add(new LongNote(noteIndex++, decideTime, iKey, (int) note.nData, longTime));
                        } else
                        {
                            // Direction codes are mirrored only when mirroring is on and a
                            // direction is set; code 0 passes through unchanged.
                            if (m_mirrorMode != 0 && note.iDir > 0)
                            {
                                var dir = (NoteDirectionMode) GetMirrorDir(note.iDir);
                                this.noteList.Add(new ShortNote(noteIndex++, decideTime, iKey, dir, (int) note.nData));
                            } else
                            {
                                this.noteList.Add(new ShortNote(noteIndex++, decideTime, iKey, (NoteDirectionMode) note.iDir,
                                                           (int) note.nData));
                            }
                        }
                    }
                }
            }
        }

        // Sound table after all tracks: a count, then for each entry an int id, an int byte length
        // and that many ASCII path bytes.
        int mapCount = reader.ReadInt32();
        if (mapCount > 0)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            int i, sampleID;
            for (i = 0; i < mapCount; i++)
            {
                sampleID = reader.ReadInt32();
                int count = reader.ReadInt32();
                string filepath = encoding.GetString(reader.ReadBytes(count));
                AudioClip clip = null;
                // Bundle loads look up the clip by file name without extension, then fall back to
                // scanning every AudioClip in the bundle for that name.
                if (m_assetBundle != null)
                {
                    filepath = Path.GetFileNameWithoutExtension(filepath);
                    clip = m_assetBundle.LoadAsset<AudioClip>(filepath);
                    if (clip == null)
                    {
                        var clips = m_assetBundle.LoadAllAssets<AudioClip>();
                        for (int j = 0; j < clips.Length; j++)
                        {
                            if (clips[j].name == filepath)
                            {
                                clip = clips[j];
                                break;
                            }
                        }
                    }
                } else
                {
                    // File loads request the path relative to the chart's directory; on error they
                    // retry once with the extension replaced by .mp3.
                    string path = Path.Combine(m_soundPath, filepath);
                    WWW www = new WWW(path);
                    while (!www.isDone)
                    {
                    }

                    if (string.IsNullOrEmpty(www.error))
                    {
                        clip = www.GetAudioClip(false, false);
                    } else
                    {
                        filepath = Path.GetFileNameWithoutExtension(filepath);
                        filepath = filepath + ".mp3";
                        path = Path.Combine(m_soundPath, filepath);
                        www.Dispose();
                        www = new WWW(path);
                        while (!www.isDone)
                        {
                        }

                        if (string.IsNullOrEmpty(www.error))
                        {
                            clip = www.GetAudioClip(false, false);
                        }
                    }
                    www.Dispose();
                }

                // A duplicate sample id makes Dictionary.Add throw, which aborts the whole load; a
                // missing clip is only logged and left out of the map.
                if (clip != null)
                {
                    soundMap.Add(sampleID, clip);
                } else
                {
                    if (m_soundPath != null)
                    {
                        Debug.LogWarning("can't create sound: " + Path.Combine(m_soundPath, filepath));
                    } else
                    {
                        Debug.LogWarning("can't create sound: " + filepath);
                    }
                }
            }
        }

        // If either marker is missing, both fall back to fixed values of 60 and 65 seconds.
        if (halfPlayTime <= 0f || halfNoteTime <= 0f)
        {
            halfNoteTime = 60f;
            halfPlayTime = 65f;
        }

        // Sorts by each note's own comparison, which orders by playTime for the note types shown
        // here. An empty list throws at the next line, and Create logs that and returns null.
        this.noteList.Sort();
        INote tailNote = this.noteList[this.noteList.Count - 1];
        // Total play time comes from the last-starting note: the tail of its link chain, its long
        // end time, or else its start time.
        if (tailNote.isLink)
        {
            NoteLink noteLink = tailNote.link.GetTail();
            totalPlayTime = noteLink.playTime;
        } else
        {
            totalPlayTime = tailNote.longTime > 0 ? tailNote.longTime : tailNote.playTime;
        }

        // Second pass over the sorted notes: skips non-notes and computes combo ticks, link
        // adjacency, duel pairs and counts.
        noteCount = 0;
        maxCombo = 0;
        int duelID = 1;
        INote prevNote = null;
        // The most recent link chain on each key, indexed by the tail's key value.
        LinkNote[] linkNotes = new LinkNote[8];
        for (int i = 0; i < this.noteList.Count; i++)
        {
            INote note2 = this.noteList[i];
            if (!note2.isNote)
            {
                continue;
            }

            // A note starting within two grids after the previous chain on its key ended marks
            // that chain as adjacent.
            if (linkNotes[(int) note2.key] != null)
            {
                if (note2.playTime - linkNotes[(int) note2.key].endTime <= timePerGrid * 2)
                {
                    linkNotes[(int) note2.key].isAdjacentLink = true;
                }
            }

            if (note2.type == NoteType.LONG)
            {
                LongNote lN = note2 as LongNote;
                // Example with timePerGrid 0.125: a long note from 1.0 to 1.5 is shortened to
                // 1.375. Ticks run while below 1.25, giving 1.0 and 1.125, so it adds 2 to
                // maxCombo, plus 1 below for the note itself.
                if (lN.longTime - lN.playTime > timePerGrid)
                {
                    lN.longTime -= timePerGrid;
                }

                float endTime = note2.longTime - timePerGrid;
                for (float playTime = note2.playTime; playTime < endTime; playTime += timePerGrid)
                {
                    lN.comboTimes.Add(playTime);
                }

                // A very short hold still contributes one tick, at its end time.
                if (lN.comboTimes.Count == 0)
                {
                    lN.comboTimes.Add(note2.longTime);
                }

                maxCombo += note2.comboTimes.Count;
            } else if (note2.type == NoteType.LINK)
            {
                float playTime = note2.playTime;
                NoteLink noteLink;
                // Walks to the chain's last node; playTime ends up as the time of the node before
                // it, or as the head's time for a one-segment chain.
                for (noteLink = note2.link; noteLink.nextLink != null; noteLink = noteLink.nextLink)
                {
                    playTime = noteLink.playTime;
                }

                // A final segment of at least three grids is pulled back by one grid, and that
                // shortened time becomes the LinkNote's endTime.
                if (noteLink.playTime - playTime >= timePerGrid * 3)
                {
                    noteLink.playTime -= timePerGrid;
                }

                LinkNote lN = note2 as LinkNote;
                lN.endTime = noteLink.playTime;
                linkNotes[(int) noteLink.key] = lN;

                // Ticks every grid from the head up to one grid before the tail; if none fit, one
                // tick is placed at the tail.
                float endTime = noteLink.playTime - timePerGrid;
                for (playTime = note2.playTime; playTime < endTime; playTime += timePerGrid)
                {
                    note2.comboTimes.Add(playTime);
                }

                if (note2.comboTimes.Count == 0)
                {
                    note2.comboTimes.Add(noteLink.playTime);
                }

                maxCombo += note2.comboTimes.Count;
            }

            // Every playable note counts once toward noteCount and once toward maxCombo, on top of
            // its ticks.
            noteCount++;
            maxCombo++;
            // Counts notes that end before halfNoteTime, with a 1 ms tolerance.
            if (note2.endTime < halfNoteTime - 1e-3f)
            {
                halfNoteCount++;
            }

            // Consecutive notes less than 10 ms apart form a duel pair sharing a new id. In a run
            // of three, the middle note is re-tagged with the second pair's id, so the ids come
            // out 1, 2, 2.
            if (prevNote != null && Mathf.Abs(note2.playTime - prevNote.playTime) < 0.01f)
            {
                note2.isDuel = true;
                note2.duelID = duelID;
                prevNote.isDuel = true;
                prevNote.duelID = duelID++;
            }

            prevNote = note2;
        }

        return true;
    }

    /// <summary>
    /// RightLeft reverses KEY_1..KEY_6; TopDown swaps 1 with 3 and 4 with 6 and keeps 2 and 5; All
    /// swaps the 1-3 group with 4-6. Each mapping is its own inverse, and KEY_7 comes back
    /// unchanged.
    /// </summary>
    private NoteKeyType GetMirrorKey(NoteKeyType iKey)
    {
        if (m_mirrorMode == MirrorMode.RightLeft)
        {
            switch (iKey)
            {
            case NoteKeyType.KEY_1:
                iKey = NoteKeyType.KEY_6;
                break;
            case NoteKeyType.KEY_2:
                iKey = NoteKeyType.KEY_5;
                break;
            case NoteKeyType.KEY_3:
                iKey = NoteKeyType.KEY_4;
                break;
            case NoteKeyType.KEY_4:
                iKey = NoteKeyType.KEY_3;
                break;
            case NoteKeyType.KEY_5:
                iKey = NoteKeyType.KEY_2;
                break;
            case NoteKeyType.KEY_6:
                iKey = NoteKeyType.KEY_1;
                break;
            }
        } else if (m_mirrorMode == MirrorMode.TopDown)
        {
            switch (iKey)
            {
            case NoteKeyType.KEY_1:
                iKey = NoteKeyType.KEY_3;
                break;
            case NoteKeyType.KEY_2:
                iKey = NoteKeyType.KEY_2;
                break;
            case NoteKeyType.KEY_3:
                iKey = NoteKeyType.KEY_1;
                break;
            case NoteKeyType.KEY_4:
                iKey = NoteKeyType.KEY_6;
                break;
            case NoteKeyType.KEY_5:
                iKey = NoteKeyType.KEY_5;
                break;
            case NoteKeyType.KEY_6:
                iKey = NoteKeyType.KEY_4;
                break;
            }
        } else if (m_mirrorMode == MirrorMode.All)
        {
            switch (iKey)
            {
            case NoteKeyType.KEY_1:
                iKey = NoteKeyType.KEY_4;
                break;
            case NoteKeyType.KEY_2:
                iKey = NoteKeyType.KEY_5;
                break;
            case NoteKeyType.KEY_3:
                iKey = NoteKeyType.KEY_6;
                break;
            case NoteKeyType.KEY_4:
                iKey = NoteKeyType.KEY_1;
                break;
            case NoteKeyType.KEY_5:
                iKey = NoteKeyType.KEY_2;
                break;
            case NoteKeyType.KEY_6:
                iKey = NoteKeyType.KEY_3;
                break;
            }
        }

        return iKey;
    }

    /// <summary>
    /// Direction codes are swapped in pairs, each its own inverse: RightLeft pairs 2-8, 3-7 and
    /// 4-6; TopDown pairs 1-5, 2-4 and 6-8; All adds or subtracts 4 across 1-8. Unlisted codes pass
    /// through.
    /// </summary>
    private int GetMirrorDir(int iDir)
    {
        if (m_mirrorMode == MirrorMode.RightLeft)
        {
            switch (iDir)
            {
            case 2:
                iDir = 8;
                break;
            case 3:
                iDir = 7;
                break;
            case 4:
                iDir = 6;
                break;
            case 6:
                iDir = 4;
                break;
            case 7:
                iDir = 3;
                break;
            case 8:
                iDir = 2;
                break;
            }
        } else if (m_mirrorMode == MirrorMode.TopDown)
        {
            switch (iDir)
            {
            case 1:
                iDir = 5;
                break;
            case 2:
                iDir = 4;
                break;
            case 4:
                iDir = 2;
                break;
            case 5:
                iDir = 1;
                break;
            case 6:
                iDir = 8;
                break;
            case 8:
                iDir = 6;
                break;
            }
        } else if (m_mirrorMode == MirrorMode.All)
        {
            switch (iDir)
            {
            case 1:
                iDir = 5;
                break;
            case 2:
                iDir = 6;
                break;
            case 3:
                iDir = 7;
                break;
            case 4:
                iDir = 8;
                break;
            case 5:
                iDir = 1;
                break;
            case 6:
                iDir = 2;
                break;
            case 7:
                iDir = 3;
                break;
            case 8:
                iDir = 4;
                break;
            }
        }

        return iDir;
    }

    private int[] m_keyCount;
    private MirrorMode m_mirrorMode;
    /// <summary>
    /// Open link tails waiting for a continuation; filled and pruned while the note track is read.
    /// </summary>
    private List<NoteLink> m_linkNotes = new List<NoteLink>();
    /// <summary>
    /// Set by the bundle overloads; makes the sound table load from the bundle instead of issuing
    /// file requests.
    /// </summary>
    private AssetBundle m_assetBundle;
    /// <summary>
    /// Directory URL of the chart file, set by the path overload and also used in missing-sound
    /// warnings.
    /// </summary>
    private string m_soundPath;
#region IDisposable Support
    private bool disposedValue = false; // 중복 호출을 검색하려면

    /// <summary>
    /// Only drops references; the lists, map and array already handed to a NoteTrack stay intact
    /// because the track holds its own references. Repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing) {
                noteList = null;
                tempoList = null;
                soundMap = null;
                m_linkNotes.Clear();
                m_linkNotes = null;
                m_keyCount = null;
                m_assetBundle = null;
                m_soundPath = null;
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }
#endregion
}
}
