/*
 * Configuration for the panel state manager; the reporter interval defaults to 10000.
 */
using ProtectorNet.ByteTools;

namespace ProtectorNet
{
    public class StateManagerConfig
    {
        public int PanelStateManagerReporterInterval { get; set; } = 1000*10;
    }
}
