/*
 * Defines five two-tone colour presets, each with a top and a bottom colour, that an image value
 * can name instead of a URL. A preset is named by a string from color1 to color5. ToColor turns a
 * name into its colours, Contains tells preset names apart from other image values, and
 * GenerateImage picks a name at random or from a user id.
 */
using System;
using UnityEngine;

namespace PriveRen
{
    public static class PhotoColor
    {
        #region Variables
        public const string COLOR1 = "color1";
        public const string COLOR2 = "color2";
        public const string COLOR3 = "color3";
        public const string COLOR4 = "color4";
        public const string COLOR5 = "color5";

        public static SpriteColor color1 = new SpriteColor { top = new Color32(255, 164, 0, 255), bottom = new Color32(216, 0, 0, 255) };
        public static SpriteColor color2 = new SpriteColor { top = new Color32(126, 219, 0, 255), bottom = new Color32(14, 71, 0, 255) };
        public static SpriteColor color3 = new SpriteColor { top = new Color32(217, 0, 240, 255), bottom = new Color32(88, 0, 98, 255) };
        public static SpriteColor color4 = new SpriteColor { top = new Color32(0, 131, 240, 255), bottom = new Color32(0, 45, 77, 255) };
        public static SpriteColor color5 = new SpriteColor { top = new Color32(0, 213, 255, 255), bottom = new Color32(0, 76, 83, 255) };
        #endregion

        #region Structs
        /// <summary>
        /// top and bottom hold the two ends of a preset; the Color32 values above convert to Color
        /// when assigned.
        /// </summary>
        public struct SpriteColor
        {
            public Color top;
            public Color bottom;
        }
        #endregion

        #region Methods
        public static SpriteColor ToColor(string value)
        {
            // Null, empty and unknown names all fall back to color1, so this method returns one of
            // the five presets for any input.
            if (string.IsNullOrEmpty(value)) return color1;

            switch (value)
            {
                case COLOR1: return color1;
                case COLOR2: return color2;
                case COLOR3: return color3;
                case COLOR4: return color4;
                case COLOR5: return color5;
                default: return color1;
            }
        }

        public static bool Contains(string value)
        {
            // Unlike ToColor, this needs a non-null value, since StartsWith is called on it
            // directly.
            if (value.StartsWith("color"))
            {
                switch (value)
                {
                    case COLOR1:
                    case COLOR2:
                    case COLOR3:
                    case COLOR4:
                    case COLOR5:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Random.Range with ints excludes the upper bound, so this yields color1 through color5.
        /// </summary>
        public static string GenerateImage() { return "color" + UnityEngine.Random.Range(1, 6); }
        /// <summary>
        /// For example, uid 12 gives 12 % 5 + 1 = 3, which is color3.
        /// </summary>
        public static string GenerateImage(int uid) { return "color" + (uid % 5 + 1); }
        #endregion
    }
}
