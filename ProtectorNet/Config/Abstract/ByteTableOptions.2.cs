/*
 * Sets the byte table folder name and the update batch size.
 */
namespace ProtectorNet.Config.Abstract
{
    public class ByteTableOptions
    {
        public string ByteTableFolder { get; set; } = "data";
        public int UpdateBatchSize { get; set; } = -1;
    }
}
