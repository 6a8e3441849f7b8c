/*
 * Reads the ResponseStatus document a device sends in place of the one asked for (see
 * PTZChannelCap): a numeric code with its enum name, text and sub-code.
 */
using System;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    [XmlRoot("ResponseStatus", Namespace = "")]
    public class ResponseStatus
    {
        [XmlElement("statusCode")]
        public int StatusCode { get; set; }

        [XmlElement("statusCodeEnum")]
        public string? StatusCodeEnum { get; set; }

        [XmlElement("statusString")]
        public string? StatusString { get; set; }

        [XmlElement("subStatusCode")]
        public string? SubStatusCode { get; set; }
    }
}
