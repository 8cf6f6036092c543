/*
 * Pluggable JSON layer for socket.io that decodes a message into a list of values and encodes such
 * a list back into a string.
 */
using System.Collections.Generic;

namespace BestHTTP.SocketIO.JsonEncoders
{
    public interface IJsonEncoder
    {
        /// <summary>
        /// Decodes a json string.
        /// </summary>
        List<object> Decode(string json);

        /// <summary>
        /// Encodes an object to json string.
        /// </summary>
        string Encode(List<object> obj);
    }
}
