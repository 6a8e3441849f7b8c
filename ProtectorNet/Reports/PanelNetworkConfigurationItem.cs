/*
 * Holds one row of the panel network settings report: a panel's network addresses, model and name,
 * with the partition and site it belongs to. The connection mode is stored as a raw byte in
 * ConnectionModeVal and exposed as TCPConnectionMode through a cast.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Reports
{
    public class PanelNetworkConfigurationItem
    {
        /// <summary>
        /// Both directions are plain casts with no range check, so a stored byte with no named
        /// TCPConnectionMode member reads back as an unnamed enum value.
        /// </summary>
        public TCPConnectionMode ConnectionMode { get => (TCPConnectionMode)ConnectionModeVal; set => ConnectionModeVal =
            (byte)value; }
        public byte ConnectionModeVal { get; set; }
        public string DNSServer { get; set; }
        public string Gateway { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public int PanelId { get; set; }
        public string PanelModel { get; set; }
        public string PanelName { get; set; }
        public int PartitionId { get; set; }
        public string PartitionName { get; set; }
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        public string SubnetMask { get; set; }
    }
}
