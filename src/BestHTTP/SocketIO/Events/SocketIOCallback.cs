/*
 * Callback shapes for socket.io, one for packets and events and one for acknowledgements; both
 * receive the socket, the packet and any extra arguments.
 */
namespace BestHTTP.SocketIO.Events
{
    /// <summary>
    /// General callback for packets and events
    /// </summary>
    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);
    public delegate void SocketIOAckCallback(Socket socket, Packet packet, params object[] args);
}
