/*
 * Holds the initial settings sent to a client: a tenancy flag, a server address, dealer contact
 * fields and a version string.
 */
namespace ProtectorNet.WebServices.CustomerService
{
	public class GetInitialSettingsResponse
	{
		public bool MultiTenant { get; set; }

		public string ServerAddress { get; set; }

		public string DealerName { get; set; }

		public string DealerPhone { get; set; }

		public string DealerEmail { get; set; }

		public string DealerSite { get; set; }

		public string Version { get; set; }
		/// <summary>
		/// Only Version is set here; every other property keeps its default until assigned.
		/// </summary>
		public GetInitialSettingsResponse(string version)
		{
			Version = version;
		}
	}

}
