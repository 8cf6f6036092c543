/*
 * Pluggable JSON layer for SignalR: Encode turns any outgoing object into a JSON string, and
 * DecodeMessage turns an incoming message into a string-keyed dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using BestHTTP.SignalR.Messages;
using BestHTTP.Extensions;

namespace BestHTTP.SignalR.JsonEncoders
{
    public interface IJsonEncoder
    {
        /// <summary>
        /// Encode a simgle object to JSon string.
        /// </summary>
        string Encode(System.Object obj);

        /// <summary>
        /// Decodes and produces a dictionary from the message.
        /// </summary>
        IDictionary<string, System.Object> DecodeMessage(string json);
    }
}
