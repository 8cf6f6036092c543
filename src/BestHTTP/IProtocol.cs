/*
 * Names the protocols a connection can carry and the interface each protocol handler exposes: a
 * closed flag used for recycling and an event-handling call.
 */
using System;

namespace BestHTTP
{
    /// <summary>
    /// Type of the protocol that the client can identify.
    /// </summary>
    public enum SupportedProtocols
    {
        Unknown,
        HTTP,
        WebSocket,
        ServerSentEvents
    }

    public interface IProtocol
    {
        /// <summary>
        /// True, if the protocol closed and can be recycled.
        /// </summary>
        bool IsClosed { get; }

        void HandleEvents();
    }
}
