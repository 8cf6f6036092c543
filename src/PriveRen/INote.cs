using System;
using System.Collections.Generic;

namespace PriveRen
{
    /// <summary>
    /// One entry of a chart track: a played note (short, long, link), a key sound, a tempo
    /// change or an event. Ordered by play time, so a List&lt;INote&gt; sorts with the default
    /// comparer.
    /// </summary>
    public interface INote : IComparable<INote>
    {
        int id { get; }
        NoteType type { get; }
        NoteKeyType key { get; }
        NoteDirectionMode dir { get; }
        int soundID { get; }
        /// <summary>Pair number of two notes played at the same time.</summary>
        int duelID { get; set; }
        bool isDuel { get; set; }
        float tempo { get; }
        float playTime { get; }
        float longTime { get; }
        float endTime { get; }
        NoteLink link { get; }
        /// <summary>Times of the extra combos while a long or link note is held.</summary>
        List<float> comboTimes { get; }
        bool isNote { get; }
        bool isLong { get; }
        bool isLink { get; }
        bool isAdjacentLink { get; }
        bool isSound { get; }
    }
}
