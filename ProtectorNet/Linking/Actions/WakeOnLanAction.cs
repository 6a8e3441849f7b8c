/*
 * Builds and sends a Wake-on-LAN magic packet for a configured MAC address. The constructor sets
 * default parameter values, applies the supplied parameters and resolves a sender factory from the
 * service provider. At run time the returned function validates the parameters, parses the MAC
 * into six bytes and writes them into a 102-byte packet. It then hands the packet to a UDP sender
 * together with the target address and port.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Sends a Wake-on-LAN packet to wake a device on the network.
    /// </summary>
    [ActionCategory("Category_Network")]
    [ActionDescription("WakeOnLan_Name", "WakeOnLan_Description")]
    public class WakeOnLanAction : ActionBase, IAction
    {
        /// <summary>
        /// Comes from the service provider when one is registered, otherwise from the UDP-based
        /// default, so a host or test can swap in its own sender.
        /// </summary>
        private readonly IWakeOnLanSenderFactory senderFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        public WakeOnLanAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId)
        {
            // The defaults are assigned before ParseParameters so that supplied parameters can
            // replace them; port 9 matches the DefaultValue attribute on BroadcastPort.
            BroadcastPort = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, (int)9);
            BroadcastAddress = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider, "192.168.2.255");
            MacAddress = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            ParseParameters(parameters);

            senderFactory = serviceProvider.GetService<IWakeOnLanSenderFactory>() ?? new DefaultWakeOnLanSenderFactory();
        }

        public override bool SupportsFail => false;

        public override ActionExpense Expense => ActionExpense.LOW;

        public override bool SupportsTimeout => false;

        [ActionDescription("WakeOnLan_BroadcastAddress_Name", "WakeOnLan_BroadcastAddress_Description")]
        [ActionPlaceHolder("WakeOnLan_BroadcastAddress_PlaceHolder")]
        [SupportsBinding]
        [ParameterPriority(2)]
        [UIHints("ip")]
        public StringActionVariable BroadcastAddress { get; set; }

        [ActionDescription("WakeOnLan_Port_Name", "WakeOnLan_Port_Description")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [DefaultValue(9)]
        [ParameterPriority(3)]
        public PrimitiveActionVariable<int> BroadcastPort { get; set; }

        [SupportsBinding]
        [ParameterPriority(1, true)]
        [UIHints("mac")]
        [ActionDescription("WakeOnLan_MacAddress_Name", "WakeOnLan_MacAddress_Description")]
        [ActionPlaceHolder("WakeOnLan_MacAddress_PlaceHolder")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public StringActionVariable MacAddress { get; }

        /// <summary>
        /// Returns the first unicast address of the first active, non-loopback network interface.
        /// </summary>
        private string GetUnicastAddress()
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();

            // Interfaces are checked in the order the OS enumerates them; one that is up, not
            // loopback and has no unicast address is passed over because its inner loop never
            // runs.
            foreach (var nic in nics)
            {
                // Filter out stuff, like loopback
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback
                    || !nic.OperationalStatus.Equals(OperationalStatus.Up))
                {
                    continue;
                }
                Console.WriteLine(nic.Description);
                var ipprops = nic.GetIPProperties();
                var addrs = ipprops.UnicastAddresses;

                foreach (var addr in addrs)
                {
                    // Returns on the first element, so the result is whichever address family the
                    // OS lists first for that interface.
                    return addr.Address.ToString();
                }
            }

            // Null means no interface qualified; the caller passes that value on as the target.
            return null;
        }

        private byte[] FormatMac(string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress)) return null;
            // Stripping ':' and '-' turns both "AA:BB:CC:DD:EE:FF" and "AA-BB-CC-DD-EE-FF" into 12
            // hex characters; any other separator leaves a length other than 12, and the result is
            // null.
            macAddress = macAddress.Replace(":", "", StringComparison.CurrentCultureIgnoreCase).Replace("-", "", StringComparison.CurrentCultureIgnoreCase);
            if (macAddress.Length != 12) return null;

            var data = new byte[6];

            for (var i = 0; i < 6; i++)
            {
                string byteValue = macAddress.Substring(i * 2, 2);
                try
                {
                    // Each two-character slice is read as base 16, e.g. "1A" becomes 26; a non-hex
                    // character throws here, and that becomes null so the caller reports an
                    // invalid MAC.
                    data[i] = Convert.ToByte(byteValue, 16);
                }
                catch
                {
                    return null;
                }
            }

            return data;
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            // 6 sync bytes of 0xFF plus 16 copies of the 6-byte MAC: 6 + 96 = 102.
            var totalPacketSize = 102;

            return async context =>
            {
                // Parameters are validated before any value is read, so a missing required value
                // stops execution before packet building.
                await ValidateParameters(context, true);

                var macAddress = await MacAddress.GetValue(context);
                var macFormatted = FormatMac(macAddress);

                // FormatMac returns either null or exactly six bytes, so in practice only the null
                // check is reached.
                if (macFormatted == null || macFormatted.Length != 6)
                {
                    return ActionResult.Error(new Exception("Invalid Mac Address " + await MacAddress.GetValue(context) + " Specified"));
                }
                var output = new byte[totalPacketSize];
                for (int i = 0; i < 6; i++) output[i] = 0xff;
                var pos = 6;
                // Copy i goes to offset 6 + i*6; for example, i = 15 fills bytes 96 to 101, which
                // are the last bytes of the buffer.
                for (var i = 0; i < 16; i++)
                {
                    for (var c = 0; c < 6; c++)
                        output[i * 6 + c + pos] = macFormatted[c];
                }

                var sender = senderFactory.Create();
                // The interface address is used only when the bound value is null; an empty string
                // is passed to the sender unchanged.
                var broadcastAddress = await BroadcastAddress.GetValue(context) ?? GetUnicastAddress();

                await sender.SendAsync(output, broadcastAddress, await BroadcastPort.GetValue(context));

                return ActionResult.Success();
            };
        }

        /// <summary>
        /// The two interfaces separate the creation of the packet from the network I/O, which is
        /// the part the factory lets callers replace.
        /// </summary>
        public interface IWakeOnLanSenderFactory
        {
            IWakeOnLanSender Create();
        }

        public interface IWakeOnLanSender
        {
            Task SendAsync(byte[] data, string ip, int port);
        }

        public class DefaultWakeOnLanSenderFactory : IWakeOnLanSenderFactory
        {
            public IWakeOnLanSender Create()
            {
                return new WakeOnLanSender();
            }

            public class WakeOnLanSender : IWakeOnLanSender
            {
                /// <summary>
                /// EnableBroadcast allows a broadcast address as the target, and Connect fixes the
                /// remote endpoint so the send needs no address; the using declaration disposes the
                /// client after the awaited send.
                /// </summary>
                public async Task SendAsync(byte[] data, string ip, int port)
                {
                    using UdpClient client = new UdpClient();
                    client.EnableBroadcast = true;
                    client.Connect(ip, port);

                    await client.SendAsync(data, data.Length);
                }
            }
        }
    }
}
