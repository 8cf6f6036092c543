using UnityEngine;

namespace PriveRen
{
    public static class NoteDirectionModeExtensions
    {
        /// <summary>
        /// Rotation about Z of a direction note's arrow, drawn pointing up: TOP is none, each
        /// step clockwise turns it a further 45 degrees.
        /// </summary>
        public static Quaternion ToRotate(this NoteDirectionMode dir)
        {
            if (dir == NoteDirectionMode.NONE)
            {
                return Quaternion.identity;
            }
            return Quaternion.Euler(0f, 0f, -45f * ((int)dir - (int)NoteDirectionMode.TOP));
        }
    }
}
