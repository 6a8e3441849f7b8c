/*
 * XML form of one PTZ preset, with elements in no namespace: whether it is enabled, its id and its
 * name.
 */
using System;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    [XmlRoot("PTZPreset", Namespace = "")]
    public class PTZPreset
    {
        [XmlElement("enabled")]
        public bool Enabled { get; set; }

        [XmlElement("id")]
        public string? Id { get; set; }

        [XmlElement("presetName")]
        public string? Name { get; set; }
    }
}
