/*
 * Kinds of HTTP request SignalR issues; OnPrepareRequestDelegate receives the kind so that each
 * request can be adjusted before it is sent.
 */
using BestHTTP;

namespace BestHTTP.SignalR
{
    public delegate void OnPrepareRequestDelegate(Connection connection, HTTPRequest req, RequestTypes type);

    public enum RequestTypes
    {
        Negotiate,
        Connect,
        Start,
        Poll,
        Send,
        Reconnect,
        Abort,
        Ping
    }
}
