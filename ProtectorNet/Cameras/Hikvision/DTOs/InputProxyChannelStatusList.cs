/*
 * Maps the device's channel status list to InputProxyChannelStatus entries, one per element,
 * starting empty so a reply with none still gives a non-null list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    [Serializable, XmlRoot("InputProxyChannelStatusList", Namespace = "")]
    public class InputProxyChannelStatusList
    {
        public InputProxyChannelStatusList()
        {
            InputProxyChannelsStatus = new List<InputProxyChannelStatus>();
        }
        [XmlElement("InputProxyChannelStatus", Namespace ="")]
        public List<InputProxyChannelStatus> InputProxyChannelsStatus { get; set; }
    }
}
