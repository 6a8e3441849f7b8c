/*
 * Settings for the UDP firmware update server, bound from Gen1Controllers:Firmware:UDPServer and
 * registered as a singleton.
 */
namespace ProtectorNet.UDPFirmwareUpdater
{
    public class UDPFirmwareServerSettings
    {        
        public BootLoaderVersion ODMBootLoaderVersion { get; set; }
        public BootLoaderVersion PRSBootLoaderVersion { get; set; }

        public int DelayBeforeTransmission { get; set; }
        public int LinesToSend { get; set; }

        public int TimeBeforeAbandon { get; set; }
        public int MaxAttempts { get; set; }
        
        public int InitialRetryDelay { get; set; }
        public int EraseRetryDelay { get; set; }
        public int MaxRetryDelay { get; set; }

        /// <summary>
        /// Only these two have defaults; unless configured, the integers above stay 0 and the
        /// version structs keep their default values.
        /// </summary>
        public int ListenPort { get; set; } = 9876;
        public int RTPercentMultiple { get; set; } = 10;

    }
}
