/*
 * Authentication schemes for a request, with Unknown as the zero value.
 */
namespace BestHTTP.Authentication
{
    /// <summary>
    /// Supported authentication methods.
    /// </summary>
    public enum AuthenticationTypes
    {
        Unknown,
        Basic,
        Digest
    }
}
