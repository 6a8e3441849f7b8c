using System.Collections.Generic;
using SyleLio.Lang;

namespace SyleLio.WebPush
{
    class PushNotification
    {
        /// <summary>
        /// Defaults to the vendor product name, so every push carries the same title.
        /// </summary>
        public string Title { get; set; } = Vendor.ProductName;
        public string MessageType { get; set; }

        public IEnumerable<object> Data { get; set; }
    }
}
