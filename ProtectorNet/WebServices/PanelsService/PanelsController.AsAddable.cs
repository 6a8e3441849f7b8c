/*
 * The addable copy of a discovered unknown panel (moved out of PanelsController.IOValidation.cs, whose input and relay checks
 * do not build yet, so that the unknown-panel listing of PanelsController.DeleteAndUnknownPanels.cs builds with it).
 */
using ProtectorNet.Controllers;

namespace ProtectorNet.WebServices.PanelsService
{
	public partial class PanelsController
	{
		/// <summary>
		/// Copies the identity, network, firmware, tenant and connection fields into a new
		/// UnknownPanel with Valid set to true. Every other property keeps its default, and the
		/// source object is left unchanged.
		/// </summary>
		private static UnknownPanel AsAddable(UnknownPanel panel)
		{
			return new UnknownPanel
			{
				Name = panel.Name,
				MacAddress = panel.MacAddress,
				IPAddress = panel.IPAddress,
				Firmware = panel.Firmware,
				FirstConnection = panel.FirstConnection,
				LastConnection = panel.LastConnection,
				Tenant = panel.Tenant,
				ConfiguredIP = panel.ConfiguredIP,
				SubnetMask = panel.SubnetMask,
				Gateway = panel.Gateway,
				DNS = panel.DNS,
				ConnectionMode = panel.ConnectionMode,
				Model = panel.Model,
				OEM = panel.OEM,
				Valid = true
			};
		}
	}
}
