/*
 * Exception for a failed panel lookup; its argument, a MAC address or panel id, fills the message.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace ProtectorNet.Linking.PanelCommunicator {
	public class PanelNotFoundException : Exception{
 		private const string messageFormat = "Panel {0} Not Found";

		public PanelNotFoundException(string macAddress) : base(string.Format(
			messageFormat,
			macAddress)) { }
	}
}
