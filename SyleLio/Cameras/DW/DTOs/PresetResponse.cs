/*
 * Answer of a PTZ preset made or renamed on a DW Spectrum server: the preset's id on the camera.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Cameras.DW.DTOs
{
    [DataContract]
    public class PresetResponse
    {
        [DataMember(Name = "id")] public string Id { get; set; }
    }
}
