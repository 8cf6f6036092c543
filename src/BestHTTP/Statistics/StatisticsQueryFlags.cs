/*
 * Bit flags selecting which statistics to gather. Values combine with OR, so 3 means connections
 * plus cache, and All sets every bit.
 */
using System;

using BestHTTP.Cookies;
using BestHTTP.Caching;

namespace BestHTTP.Statistics
{
    /// <summary>
    /// Flags to define what kind of data we want to gather.
    /// </summary>
    [Flags]
    public enum StatisticsQueryFlags : byte
    {
        Connections = 1,
        Cache = 2,
        Cookies = 4,
        All = 255
    }
}
