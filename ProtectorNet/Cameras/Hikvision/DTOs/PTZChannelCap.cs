using System;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    /// <summary>
    /// The PTZ capabilities of a proxied channel (ISAPI spells the root element PTZChanelCap). A
    /// channel without PTZ answers with a ResponseStatus instead, so reading this at all is the test.
    /// </summary>
    [XmlRoot("PTZChanelCap", Namespace = "")]
    public class PTZChannelCap
    {
    }
}
