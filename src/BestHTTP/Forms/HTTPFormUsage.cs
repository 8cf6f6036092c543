/*
 * Chooses how a request's form fields are encoded when sent. Automatic leaves the choice to the
 * form code based on the fields added, while the other three fix the encoding regardless of
 * content.
 */
namespace BestHTTP.Forms
{
    public enum HTTPFormUsage
    {
        /// <summary>
        /// No fields added, than every field is added as Raw, otherwise each added field will be added as a Unity formfield. The class will determine which encoding has to be used. Raw added fields will force the post to be sent in binary mode.
        /// </summary>
        Automatic,

        /// <summary>
        /// Forces to be the post sent in url encoded mode.
        /// </summary>
        UrlEncoded,
        
        /// <summary>
        /// Forces to be the post sent in Multipart mode.
        /// </summary>
        Multipart,
        
        /// <summary>
        /// Forces the post to be sent in the same format as Unity does.
        /// </summary>
        Unity
    }
}
