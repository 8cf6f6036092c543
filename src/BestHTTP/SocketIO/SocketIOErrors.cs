/*
 * Error codes a socket.io server can report, ranging from transport and session errors to user and
 * custom errors.
 */
namespace BestHTTP.SocketIO
{
    /// <summary>
    /// Supported error codes by socket.io
    /// </summary>
    public enum SocketIOErrors
    {
        UnknownTransport,
        UnknownSid,
        BadHandshakeMethod,
        BadRequest,
        Internal,
        User,
        Custom
    }
}
