/*
 * Carries one outgoing message: its tenant, dealer customer, target subscription, type, data and,
 * for device-token sends, the push token.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.WebPush
{
    public struct WebPushMessageWrapper
    {
        public Guid TenantId { get; set; }
        public Customer Customer { get; set; }
        public AdministratorPushSubscription Subscription { get; set; }
        public string MessageType { get; set; }
        public IEnumerable<object> Data { get; set; }
        
        public string PushToken { get; set; }
    }
}
