/*
 * Builds a subscription request: a numeric subscriptionId and a list of entries. Each entry names
 * a source, says whether eventing is enabled, and carries a body typed as object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO
{
    [DataContract]
    public class SubscriptionRequest
    {
        [DataMember(Name = "subscriptionId")]
        public int SubscriptionId { get; set; }

        [DataMember(Name = "subscription")]
        public List<subscriptionReqBody> Subscription { get; set; }

        [DataContract]
        public class subscriptionReqBody
        {
            [DataMember(Name = "source")]
            public string Source { get; set; }

            [DataMember(Name = "eventingEnabled")]
            public bool EventingEnabled { get; set; }

            /// <summary>
            /// Typed as object, so the serializer writes whatever runtime value is set here.
            /// </summary>
            [DataMember(Name = "subscriptionBody")]
            public object SubscriptionBody { get; set; }
        }
    }
}
