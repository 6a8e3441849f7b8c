/*
 * A status subscription: its id, expiry time, group ids and an Extend operation.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.RealTime.Abstract
{
    public interface IStatusSubscription
    {
        Guid Id { get; }
        DateTime Expiry { get; }
        IEnumerable<string> GroupIds { get; }
        void Extend();
    }
}
