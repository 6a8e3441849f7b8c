/*
 * Groups version information: VersionInfo holds two ProtectorNetVersionInfo entries, protectorNet
 * and valnebexAC, and each gives a release version and a beta version as plain strings.
 */
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel;

namespace ProtectorNet.WebServices.CustomerService
{
	public class VersionInfo
	{
		[Description("Protector.Net version info")]
		public ProtectorNetVersionInfo protectorNet { get; set; }
		public ProtectorNetVersionInfo valnebexAC { get; set; }
	}

    public class ProtectorNetVersionInfo
    {
		[Description("Currently available release version")]
		public string releaseVersion { get; set; }
		[Description("Currently available beta verison")]
		public string betaVersion { get; set; }
    }
}
