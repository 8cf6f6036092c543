namespace PriveRen
{
    /// <summary>
    /// One point of a link note's chain: the key the link passes at a time, and the next point.
    /// </summary>
    public class NoteLink
    {
        public NoteLink(float playTime, NoteKeyType key)
        {
            this.playTime = playTime;
            this.key = key;
        }

        /// <summary>
        /// A point reached by sliding: iLink is the chart's target key of the slide, mirrored
        /// like the chart's own keys (NoteReader.GetMirrorKey) so the chain meets the next
        /// mirrored note.
        /// </summary>
        public NoteLink(float playTime, NoteKeyType key, byte iLink, MirrorMode mirror)
        {
            this.playTime = playTime;
            this.key = iLink != 0 ? Mirror((NoteKeyType)iLink, mirror) : key;
        }

        public float playTime { get; set; }
        public NoteKeyType key { get; private set; }
        public NoteLink nextLink { get; set; }

        /// <summary>The last point of the chain.</summary>
        public NoteLink GetTail()
        {
            NoteLink link = this;
            while (link.nextLink != null)
            {
                link = link.nextLink;
            }
            return link;
        }

        /// <summary>Number of points from this one to the tail, this one included.</summary>
        public int GetLinkCount()
        {
            int count = 0;
            for (NoteLink link = this; link != null; link = link.nextLink)
            {
                count++;
            }
            return count;
        }

        /// <summary>Time from this point to the next one; 0 at the tail.</summary>
        public float GetLinkTime()
        {
            return nextLink != null ? nextLink.playTime - playTime : 0f;
        }

        // The six keys sit on a ring: 1-3 up the left side from the bottom, 4-6 down the right side
        // from the top (the same tables as NoteReader.GetMirrorKey).
        private static readonly int[] s_rightLeft = { 0, 6, 5, 4, 3, 2, 1 };
        private static readonly int[] s_topDown = { 0, 3, 2, 1, 6, 5, 4 };
        private static readonly int[] s_all = { 0, 4, 5, 6, 1, 2, 3 };

        private static NoteKeyType Mirror(NoteKeyType key, MirrorMode mirror)
        {
            int k = (int)key;
            if (k < 1 || k > 6)
            {
                return key;
            }
            switch (mirror)
            {
                case MirrorMode.RightLeft: return (NoteKeyType)s_rightLeft[k];
                case MirrorMode.TopDown: return (NoteKeyType)s_topDown[k];
                case MirrorMode.All: return (NoteKeyType)s_all[k];
            }
            return key;
        }
    }
}
