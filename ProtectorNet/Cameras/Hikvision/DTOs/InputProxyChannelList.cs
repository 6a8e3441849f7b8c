/*
 * Maps the device's list of proxied input channels, each with an id, a name and a descriptor of
 * the source device behind it. Properties without attributes use their own names as element names,
 * so their lower camel case names are the element names that get read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    [Serializable, XmlRoot("InputProxyChannelList", Namespace = "")]
    public class InputProxyChannelList
    {
        /// <summary>
        /// Starting with an empty list means a reply with no InputProxyChannel elements still gives
        /// a non-null list.
        /// </summary>
        public InputProxyChannelList()
        {
            InputProxyChannels = new List<InputProxyChannel>();
        }
        /// <summary>
        /// Each InputProxyChannel element directly under the root becomes one list entry.
        /// </summary>
        [XmlElement("InputProxyChannel", Namespace = "")]
        public List<InputProxyChannel> InputProxyChannels { get; set; }
    }

    public class InputProxyChannel
    {
        public int id { get; set; }

        public string name { get; set; }

        public SourceInputPortDescriptor sourceInputPortDescriptor { get; set; }

        public class SourceInputPortDescriptor
        {
            public string proxyProtocol { get; set; }

            public string addressingFormatType { get; set; }

            public string ipAddress { get; set; }

            public int managePortNo { get; set; }

            public int srcInputPort { get; set; }

            public string userName { get; set; }

            public string connMode { get; set; }

            public string streamType { get; set; }

            public string deviceId { get; set; }

            public string model { get; set; }

            public string serialNumber { get; set; }

            public string firmwareVersion { get; set; }

        }
    }
}
