/*
 * One status subscription of a SignalR connection: a new id, the status group ids it joined, and an
 * expiry that Extend moves forward. Subscriptions the client stops renewing expire and are removed
 * by the status emitter's cleanup.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.RealTime.Abstract
{
    public class SignalRStatusSubscription : IStatusSubscription
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(2);

        public Guid Id { get; } = Guid.NewGuid();
        public DateTime Expiry { get; private set; }
        public IEnumerable<string> GroupIds { get; }

        public SignalRStatusSubscription(List<string> groupIds)
        {
            GroupIds = groupIds;
            Extend();
        }

        public void Extend() => Expiry = DateTime.UtcNow.Add(Lifetime);
    }
}
