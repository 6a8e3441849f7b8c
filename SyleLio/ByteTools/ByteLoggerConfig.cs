/*
 * Holds one setting, an output directory path. ByteWriter.WriteTo passes in a fresh instance with
 * nothing set.
 */
using System.Net.NetworkInformation;

namespace ProtectorNet.ByteTools
{
    public class ByteLoggerConfig
    {
        public string FileOutputDirectory { get; set; }
    }
}
