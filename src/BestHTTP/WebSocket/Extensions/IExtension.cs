/*
 * Contract for a WebSocket extension: it adds its offer to the upgrade request, checks the
 * server's answer, returns the frame header byte from the given flags, and encodes outgoing and
 * decodes incoming payloads.
 */
using BestHTTP.WebSocket.Frames;

namespace BestHTTP.WebSocket.Extensions
{
    public interface IExtension
    {
        /// <summary>
        /// Returns with the agreed extension headers.
        /// </summary>
        void AddNegotiation(HTTPRequest request);

        /// <summary>
        /// Returns false if the negotiation failed.
        /// </summary>
        bool ParseNegotiation(WebSocketResponse resp);

        byte GetFrameHeader(WebSocketFrame writer, byte inFlag);

        byte[] Encode(WebSocketFrame writer);

        byte[] Decode(byte header, byte[] data);
    }
}
