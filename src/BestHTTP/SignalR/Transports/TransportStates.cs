/*
 * Callback reporting a transport's old and new state on each change.
 */
using BestHTTP.SignalR.Transports;

namespace BestHTTP.SignalR.Transports
{
    public delegate void OnTransportStateChangedDelegate(TransportBase transport, TransportStates oldState, TransportStates newState);
}
