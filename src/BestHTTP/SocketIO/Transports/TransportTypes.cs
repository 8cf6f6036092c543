/*
 * Transports socket.io can use: HTTP polling or WebSocket.
 */
namespace BestHTTP.SocketIO.Transports
{
    public enum TransportTypes
    {
        Polling,
        WebSocket
    }
}
