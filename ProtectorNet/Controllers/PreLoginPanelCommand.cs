using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Parsed pre-login payload. Payloads of 38 bytes or fewer use the old layout, which carries
    /// only the MAC address and a 32-byte name.
    /// </summary>
    public class PreLoginPanelCommand
    {
        private const int MAC_START_POS = 0;
        private const int NAME_LEN = 16;
        private const int NAME_START_POS = 6;
        private const int FIRMWARE_VERSION_POS = 22;
        private const int PANEL_IP_POS = 26;
        /// <summary>
        /// The IP fields are 4 bytes each, placed back to back: 26, 30 and 34.
        /// </summary>
        private const int PANEL_ACTUAL_IP_POS = 30;                                // Subnet is 4 bytes representing 4 IP fields
        private const int PANEL_SUBNET_POS = 34;
        private const int PANEL_COMM_MODE_POS = 35;
        private const int COMM_MODE_POS = 38;
        private const int OEM_MODEL_START_POS = 39;
        private const int GATEWAY_POS = 42;
        private const int DNS_POS = 46;

        private const int OLD_NAME_LEN = 32;
        private const int OLD_PRELOGIN_CUTOFF_BYTES = 38;

               
        /// <summary>
        /// Private constructor to prevent direct construction since this object needs to be populated by a command class and is capable of throwing exceptions
        /// </summary>
        private PreLoginPanelCommand() { }


        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static PreLoginPanelCommand PopulateFieldsFromData(byte[] data)
        {
            return ByteParser.MapTo(new PreLoginPanelCommand(), data, (context, obj) =>
            {
                // When using opsec val2 + wifi in a cloud environment, IP conflict causes an extra 20 bytes
                // Need to make sure the pre-login is greater than 38 bytes to reflect this new network functionality.
                if (context.Length > OLD_PRELOGIN_CUTOFF_BYTES)
                {
                    obj.IsNewFormat = true;                                                                      // This is a new packet format

                    obj.MacAddress = context.MoveTo(MAC_START_POS).ReadMacAddress();
                    obj.PanelName = context.MoveTo(NAME_START_POS).ReadString(NAME_LEN);
                    obj.FirmwareVersion = context.MoveTo(FIRMWARE_VERSION_POS).ReadFirmwareVersion();
                    obj.PanelConfiguredIP = context.MoveTo(PANEL_IP_POS).ReadIPAddress();
                    obj.PanelActualIP = context.MoveTo(PANEL_ACTUAL_IP_POS).ReadIPAddress();
                    obj.SubnetMask = context.MoveTo(PANEL_SUBNET_POS).ReadIPAddress();
                    obj.ConnectionMode = context.MoveTo(COMM_MODE_POS).ReadEnum<TCPConnectionMode>();
                    // The OEM partner lives in bits 4 to 6 of this byte; for example, 0x35 gives
                    // (0x35 & 0x70) >> 4 = 3.
                    var prelaodInfo = context.MoveTo(OEM_MODEL_START_POS).ReadEnum<PreLoginInfoFlags>();
                    var shifted = ((int)prelaodInfo & 0x70) >> 4;
                    // A value with no matching OEMPartner member leaves the property at its
                    // default.
                    if (Enum.TryParse<OEMPartner>(shifted.ToString(), out var oemPartner))
                        obj.OEMPartner = oemPartner;

                    // The separate Valnebex flag is consulted only when the bit field decoded as
                    // 0 (CyvonixControls).
                    if (obj.OEMPartner == OEMPartner.CyvonixControls && prelaodInfo.HasFlag(PreLoginInfoFlags.Valnebex))
                        obj.OEMPartner = OEMPartner.Valnebex;

                    obj.Gateway = context.MoveTo(GATEWAY_POS).ReadIPAddress();
                    obj.DNS = context.MoveTo(DNS_POS).ReadIPAddress();
                }
                else
                {
                    obj.IsNewFormat = false;                                                                      // This is an old packet format

                    obj.MacAddress = context.MoveTo(MAC_START_POS).ReadMacAddress();
                    obj.PanelName = context.MoveTo(NAME_START_POS).ReadString(OLD_NAME_LEN);
                    // The old layout has no OEM byte, so it reports Unspecified rather than CyvonixControls (0).
                    obj.OEMPartner = OEMPartner.Unspecified;
                }
            });
        }


        /// <summary>
        /// This property returns the mac address of the controller that sent this message
        /// </summary>
        public string MacAddress { get; protected set; }

        /// <summary>
        /// This property returns the name of the panel as configured within firmware. The name of the panel may differ (or be None if never written
        /// to the panel) from the name given to a panel within the DB. This field will either be 32 or 16 bytes long depending on the length of 
        /// the pre-login packet.
        /// </summary>
        public string PanelName { get; protected set; }


        /// <summary>
        /// This property returns true if the new packet format is used for the pre-login command
        /// </summary>
        public bool IsNewFormat { get; protected set; }

        /// <summary>
        /// This property returns the version of the firmware the panel is using
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; protected set; }

        /// <summary>
        /// This property returns the IP Address of the panel
        /// </summary>
        public IPAddress PanelConfiguredIP { get; set; }

        /// <summary>
        /// In the event of an IP conflict, the panel will report its actual IP address
        /// This field is set to 0.0.0.0 when there are no issues with network connectivity
        /// </summary>
        public IPAddress PanelActualIP { get; set; }

        /// <summary>
        /// This property returns the Subnet Mask the panel is using
        /// </summary>
        public IPAddress SubnetMask { get; set; }

        /// <summary>
        /// This property returns the client or server mode the panel is using
        /// </summary>
        public TCPConnectionMode ConnectionMode { get; set; }

        /// <summary>
        /// The Gateway Address the panel will use, or use the Network Config Static IP method will use
        /// </summary>
        public IPAddress Gateway { get; set; }

        /// <summary>
        /// The DNS Address the panel will use, or use the Network Config Static IP method will use
        /// </summary>
        public IPAddress DNS { get; set; }

        /// <summary>
        /// This property returns the type of OEM partner that the panel selected in configuration.
        /// </summary>
        public OEMPartner OEMPartner { get; protected set; }
    }
}
