/*
 * Reports the result of a software version check: whether a newer version exists, the current and
 * available versions, a message, a critical flag and a response status.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel;

namespace ProtectorNet.WebServices.CustomerService
{
    public class GetLatestSoftwareVersionResponse
    {
		[Description("Is a newer version available")]
		public bool NewerAvailable { get; set; }
		[Description("Current Software Version")]
		public Version CurrentVersion { get; set; }
		[Description("Available Software Version")]
		public Version AvailableVersion { get; set; }
		public string Message { get; set; }
		public bool Critical { get; set; }
		public ResponseStatus ResponseStatus { get; set; }
    }
}
