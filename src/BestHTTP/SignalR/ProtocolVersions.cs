/*
 * SignalR protocol versions, each stored in one byte.
 */
using BestHTTP;

namespace BestHTTP.SignalR
{
    public enum ProtocolVersions : byte
    {
        Protocol_2_0,
        Protocol_2_1,
        Protocol_2_2
    }
}
