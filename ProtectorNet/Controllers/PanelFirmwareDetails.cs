/*
 * Snapshot of a panel's MAC address and customer id, taken from a session; the out-of-date lists
 * match panels by this MAC.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers {
	public class PanelFirmwareDetails : TenantConfig {
		public string MacAddress { get; set; }
		public int CustomerId { get; set; }

		public PanelFirmwareDetails(IGen1PanelSession session) {
			MacAddress = session.MacAddress;
			CustomerId = session.CustomerId;
		}
	}
}
