/*
 * Periodic update hook: the implementer receives the time elapsed since its previous call as a
 * TimeSpan.
 */
using System;

namespace BestHTTP.Extensions
{
    /// <summary>
    /// All object that implements this interface has to be registered with the HTTPUpdateDelegator's Heartbeats property.
    /// Every IHeartbeat object registered with HTTPUpdateDelegator will be called in its Update function with the real-world passed time since the last update.
    /// </summary>
    public interface IHeartbeat
    {
        void OnHeartbeatUpdate(TimeSpan dif);
    }
}
