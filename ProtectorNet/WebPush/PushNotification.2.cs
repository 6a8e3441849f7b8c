/*
 * JSON payload of a push message; Title defaults to the vendor product name.
 */
using System.Collections.Generic;
using ProtectorNet.Lang;

namespace ProtectorNet.WebPush
{
    class PushNotification
    {
        public string Title { get; set; } = Vendor.ProductName;
        public string MessageType { get; set; }

        public IEnumerable<object> Data { get; set; }
    }
}
