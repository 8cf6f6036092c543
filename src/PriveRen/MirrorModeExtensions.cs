/*
 * Maps each mirror mode to a display label: a full phrase via ToText and a two-character code via
 * ToShortText.
 */
using UnityEngine;

namespace PriveRen
{
    public static class MirrorModeExtensions
    {
        public static string ToText(this MirrorMode mode)
        {
            switch (mode)
            {
                case MirrorMode.None: return "Off";
                case MirrorMode.RightLeft: return "Right and Left";
                case MirrorMode.TopDown: return "Top and Down";
                case MirrorMode.All: return "All Mirror";
                default: return string.Empty;
            }
        }

        public static string ToShortText(this MirrorMode mode)
        {
            switch (mode)
            {
                // The leading space pads the None code to the same two-character width as the
                // others; any unlisted value gives an empty string.
                case MirrorMode.None: return " -";
                case MirrorMode.RightLeft: return "RL";
                case MirrorMode.TopDown: return "TD";
                case MirrorMode.All: return "AM";
                default: return string.Empty;
            }
        }
    }
}
