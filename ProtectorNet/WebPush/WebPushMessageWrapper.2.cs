/*
 * One message for one subscription: the subscription gives the endpoint and keys, the customer
 * gives the VAPID subject and keys, and Data is the payload.
 */
using ProtectorNet.Db;
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebPush
{
    public struct WebPushMessageWrapper
    {
        public Guid TenantId { get; set; }
        public Customer Customer { get; set; }
        public AdministratorPushSubscription Subscription { get; set; }
        public String MessageType { get; set; }
        public IEnumerable<object> Data { get; set; }
    }
}
