/*
 * Shared request enums: the HTTP verbs stored in one byte, and the reasons a request may be
 * retried. Also declares the callback type used when a connection is handed back for reuse.
 */
using BestHTTP.Authentication;

namespace BestHTTP
{
    /// <summary>
    /// HTTP methods that can be used in a request.
    /// </summary>
    public enum HTTPMethods : byte { Get = 0, Head, Post, Put, Delete, Patch, Merge }

    internal enum RetryCauses
    { 
        /// <summary>
        /// No retry.
        /// </summary>
        None,
        
        /// <summary>
        /// Socket reconnect.
        /// </summary>
        Reconnect,
        
        /// <summary>
        /// Need an extra authentication.
        /// </summary>
        Authenticate,
        
        /// <summary>
        /// Need a proxy authentication.
        /// </summary>
        ProxyAuthenticate
    }

    internal delegate void HTTPConnectionRecycledDelegate(ConnectionBase conn);
}
