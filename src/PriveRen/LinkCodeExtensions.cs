/*
 * Maps each LinkCode to the sprite name of its icon and to the service name players see, one
 * switch per method, so both answers for a given service come from the same case.
 */
namespace PriveRen
{
    public static class LinkCodeExtensions
    {
        /// <summary>Sprite name of the service's icon.</summary>
        public static string ToSprite(this LinkCode code)
        {
            switch (code)
            {
                case LinkCode.FB: return "icon_Facebook";
                case LinkCode.GP: return "icon_GooglePlay";
                case LinkCode.GC: return "icon_GameCenter";
                case LinkCode.NO: return "icon_Guest";
            }
            // Reached only when an int with no named LinkCode, such as (LinkCode)7, was cast in;
            // the empty name then selects no sprite.
            return string.Empty;
        }

        /// <summary>The service's name as shown to players.</summary>
        public static string ToLinkName(this LinkCode code)
        {
            switch (code)
            {
                case LinkCode.FB: return "Facebook";
                case LinkCode.GP: return "Google Play";
                case LinkCode.GC: return "Game Center";
                case LinkCode.NO: return "Guest";
            }
            // Same fallback as ToSprite, so an unnamed value shows no text.
            return string.Empty;
        }
    }
}
