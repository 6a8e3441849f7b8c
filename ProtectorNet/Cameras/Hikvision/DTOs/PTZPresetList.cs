using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    [XmlRoot("PTZPresetList", Namespace = "")]
    public class PTZPresetList
    {
        /// <summary>
        /// Each PTZPreset element directly under the root becomes one entry; a list without any
        /// stays empty, not null.
        /// </summary>
        [XmlElement("PTZPreset")]
        public List<PTZPreset> Presets { get; set; } = new List<PTZPreset>();
    }
}
