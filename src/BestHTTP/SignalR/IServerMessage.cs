/*
 * Lists the kinds of message a SignalR server can send, and the interface that every parsed server
 * message implements. A message reports its kind through Type, and Parse fills it from the data it
 * is given. Result and Failure answer a hub method the client invoked, Progress carries interim
 * data for such a call, and MethodCall is the server invoking a client-side hub method.
 */
namespace BestHTTP.SignalR
{
    /// <summary>
    /// Message types that a server can send to the client.
    /// </summary>
    public enum MessageTypes
    {
        /// <summary>
        /// Server sends this as a heartbeat message.
        /// </summary>
        KeepAlive,

        /// <summary>
        /// Client -> Server general data message.
        /// </summary>
        Data,

        /// <summary>
        /// Client -> Server, multiple data messages in one message.
        /// </summary>
        Multiple,

        /// <summary>
        /// A method's return value, with State, Id or Error fields.
        /// </summary>
        Result,

        /// <summary>
        /// Server indicates that some error occurred.
        /// </summary>
        Failure,

        /// <summary>
        /// This message sent when a Hub method was invoked on the server.
        /// </summary>
        MethodCall,

        /// <summary>
        /// Indicates progress data.
        /// </summary>
        Progress
    }
}

namespace BestHTTP.SignalR.Messages
{
    /// <summary>
    /// Known interface for messages that are sent from a SignalR to clients.
    /// </summary>
    public interface IServerMessage
    {
        MessageTypes Type { get; }
        void Parse(System.Object data);
    }
}
