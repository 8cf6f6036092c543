/*
 * Implemented by hub messages that carry an invocation id.
 */
namespace BestHTTP.SignalR.Messages
{
    public interface IHubMessage
    {
        /// <summary>
        /// Unique ID of the message.
        /// </summary>
        ulong InvocationId { get; }
    }
}
