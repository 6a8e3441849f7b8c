/*
 * Mutable record of one panel's firmware update: its identity, where it connects from, the UDP
 * server session bound to it, and its progress.
 */
using System;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.UDPFirmwareUpdater.Server;
using static ProtectorNet.UDPFirmwareUpdater.Server.UDPFirmwareUpdateServer;

namespace ProtectorNet.Controllers {
	public class PanelUpdateSession {

		public Guid TenantId { get; set; }
		public uint PanelId { get; set; }
		public string MacAddress { get; set; }

		/// <summary>
		/// Uses the same "tenantId:panelId" format as the notifier's dictionary keys.
		/// </summary>
		public string Id {
			get => TenantId.ToString () + ':' + PanelId.ToString ();
		}

		public int PartitionId { get; set; }
		public int CustomerId { get; set; }
		public string IpAddress { get; set; }
		public FirmwareVersion Firmware { get; set; }
		/// <summary>
		/// Null while no UDP server session is bound; list lookup only matches entries where this
		/// is null.
		/// </summary>
		public string SessionId { get; set; }
		public FirmwareDeviceType CurrentFile { get; set; }
		public double Percent { get; set; }
		public PanelStatusEntity Status { get; set; }
		public UpdateStage Stage { get; set; }

		/// <summary>
		/// -1 can never equal a floored percentage, so the first reading, even 0, gets reported.
		/// </summary>
		public double LastPercentSent { get; set; } = -1;

		/// <summary>
		/// Clears the server binding and progress but keeps identity and Status.
		/// </summary>
		public void Reset () {
			SessionId = null;
			CurrentFile = FirmwareDeviceType.Unknown;
			Percent = 0;
			LastPercentSent = -1;
			Stage = UpdateStage.Unknown;
		}
	}
}
