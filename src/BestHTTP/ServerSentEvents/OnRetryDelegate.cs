using System;

namespace BestHTTP.ServerSentEvents
{
    /// <summary>
    /// Delegate for request start/retry notifications.
    /// </summary>
    public delegate bool OnRetryDelegate(EventSource eventSource);
}
