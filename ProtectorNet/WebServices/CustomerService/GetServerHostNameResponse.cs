/*
 * Describes the server's network identity: host name, public IP, port, a response status and a
 * list of network interfaces, each giving name, address, DHCP state and gateway presence.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProtectorNet.WebServices.CustomerService
{
    public class GetServerHostNameResponse
    {
		[Description("Server Host Name")]
		public string Hostname { get; set; }
		[Description("Public IP address of Server")]
        public string PublicIP { get; set; }
        public int ServerPort { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
		[Description("List of NIC(s) on Server")]
		public List<ServerInterface> Interfaces { get; set; } = new List<ServerInterface>();
    
		public class ServerInterface
		{
            public string Name { get; set; }
            public string IpAddress { get; set; }
            public bool DHCPEnabled { get; set; }
            public bool HasGateway { get; set; }
        }
    }
}
