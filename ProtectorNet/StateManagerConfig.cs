/*
 * Holds the state manager setting bound from Gen1Controllers:StateManager; the interval stays
 * 10000 when the key is absent.
 */
using System.Security.Cryptography;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Firmware;
using ProtectorNet.Notifications.Abstract;

namespace ProtectorNet {
	public class StateManagerConfig {
		public int PanelStateManagerReporterInterval { get; set; } = 10000;
	}
}
