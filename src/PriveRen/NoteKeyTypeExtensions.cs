using UnityEngine;

namespace PriveRen
{
    /// <summary>
    /// Where each key's touch button sits in the play area. UIDecideRing records the positions
    /// (SetPosition) as it lays out its buttons; the notes fly to them.
    /// </summary>
    public static class NoteKeyTypeExtensions
    {
        private static readonly Vector3[] s_positions = new Vector3[System.Enum.GetValues(typeof(NoteKeyType)).Length];

        public static void SetPosition(this NoteKeyType key, Vector3 position)
        {
            s_positions[(int)key] = position;
        }

        public static Vector3 ToPosition(this NoteKeyType key)
        {
            return s_positions[(int)key];
        }

        /// <summary>Rotation about Z that turns the X axis from the ring's centre towards the key.</summary>
        public static Quaternion ToRotate(this NoteKeyType key)
        {
            Vector3 pos = s_positions[(int)key];
            return Quaternion.Euler(0f, 0f, Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg);
        }
    }
}
