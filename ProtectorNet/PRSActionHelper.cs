/*
 * Lists the output numbers that a panel action affects, reducing any number above 64 by 64, and
 * returns an empty list for any other action code.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet {
	public static class PRSActionHelper {
		public static List<int> ParseOutputIndex(PanelActionCode actionCode, int target, int param1, int param2) {
			switch (actionCode) {
				case PanelActionCode.Relay_Turn_On:
				case PanelActionCode.Relay_Turn_Off:
				case PanelActionCode.Relay_Toggle:
				case PanelActionCode.Relay_Pulse_High:
				case PanelActionCode.Relay_Pulse_Low:
				case PanelActionCode.Relay_Pulse_Opposite:
					return new List<int>() { target > 64 ? target - 64 : target };
				case PanelActionCode.Relay_Turn_On_Multi:
				case PanelActionCode.Relay_Turn_Off_Multi:
				case PanelActionCode.Relay_Toggle_Multi:
				case PanelActionCode.Relay_Pulse_High_Multi:
				case PanelActionCode.Relay_Pulse_Low_Multi:
					// The multi-relay codes pack extra targets into the high and low bytes of param1
					// and param2, and zero bytes are skipped. Example: target 3 with param1 0x4205
					// and param2 0 gives [3, 5, 2], low byte before high.
					int param1Target1 = param1 >> 8;
					int param1Target2 = param1 - (param1Target1 << 8);

					int param2Target1 = param2 >> 8;
					int param2Target2 = param2 - (param2Target1 << 8);

					var outputDevice = new List<int>() { target > 64 ? target - 64 : target };

					if (param1Target2 != 0)
						outputDevice.Add(param1Target2 > 64 ? param1Target2 - 64 : param1Target2);

					if (param1Target1 != 0)
						outputDevice.Add(param1Target1 > 64 ? param1Target1 - 64 : param1Target1);

					if (param2Target2 != 0)
						outputDevice.Add(param2Target2 > 64 ? param2Target2 - 64 : param2Target2);

					if (param2Target1 != 0)
						outputDevice.Add(param2Target1 > 64 ? param2Target1 - 64 : param2Target1);

					return outputDevice;
			}
			return new List<int>();
		}
	}
}
