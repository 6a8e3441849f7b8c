/*
 * Holds one configuration change as a plain value: the config's Guid, its type, the operation, a
 * numeric Id, a timestamp and text contents.
 */
using ProtectorNet.Cameras.Abstract.Enums;

namespace ProtectorNet.Cameras.Recording.Services
{
    public struct ConfigItem
    {
        public Guid ConfigId { get; set; }
        public ConfigType Type { get; set; }
        public ConfigOperation Operation { get; set; }
        public int Id { get; set; }
        public DateTime LastUpdated { get; set; }
        public string Contents { get; set; }
    }
}
