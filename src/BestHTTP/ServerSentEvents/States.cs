/*
 * Lifecycle states of a server-sent events source, plus a callback that reports the old and new
 * state.
 */
namespace BestHTTP.ServerSentEvents
{
    public delegate void OnStateChangedDelegate(EventSource eventSource, States oldState, States newState);

    public enum States
    {
        Initial,
        Connecting,
        Open,
        Retrying,
        Closing,
        Closed
    }
}
