/*
 * States of a SignalR connection, listed from Initial through authenticating, negotiating and
 * connecting to Connected, then Reconnecting and Closed. OnStateChanged carries the connection
 * together with both the old and the new state.
 */
using BestHTTP;

namespace BestHTTP.SignalR
{
    public delegate void OnStateChanged(Connection connection, ConnectionStates oldState, ConnectionStates newState);

    /// <summary>
    /// States of the connection.
    /// </summary>
    public enum ConnectionStates
    {
        /// <summary>
        /// The initial state of the connection. The connection isn't connected and you can call the Open function.
        /// </summary>
        Initial,

        Authenticating,

        Negotiating,
        
        Connecting,
        
        Connected,
        
        Reconnecting,
        
        Closed
    }
}
