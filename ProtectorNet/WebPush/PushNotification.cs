/*
 * JSON payload sent to browsers: a product-name title, the message type and data items.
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
