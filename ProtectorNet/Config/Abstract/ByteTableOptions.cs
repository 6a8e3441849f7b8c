/*
 * Holds badge data table storage and panel update settings; unset values keep their initializer
 * defaults.
 */
namespace ProtectorNet.Config.Abstract
{
    public class ByteTableOptions
    {
        public string ByteTableFolder { get; set; } = "data";
        public int UpdateBatchSize { get; set; } = -1;
        public bool ForcePanelEncryption { get; set; } = true;
        public bool DisableDifferentialUpdates { get; set; } = false;
    }
}
