/*
 * Holds one settable output directory path for byte logging.
 */
namespace ProtectorNet.ByteTools
{
    public class ByteLoggerConfig
    {
        public string FileOutputDirectory { get; set; }
    }
}
