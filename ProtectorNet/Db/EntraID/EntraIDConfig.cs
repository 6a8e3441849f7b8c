/*
 * Holds one set of directory sync settings: tenant and client credentials, the polling interval,
 * the delta link, the last sync time and any error text, the user mapping, whether to import
 * pictures, and the cloud.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.Db.EntraID
{
	[DataContract]
	public class EntraIDConfig
	{
		
		[Key]
		[DataMember]
		public int Id { get; set; }
		
		[DataMember]
		public string? TenantId { get; set; }
		[DataMember]
		public string? ClientId { get; set; }
		[DataMember]
		public string? ClientSecret { get; set; }
		[DataMember]
		public int PollingTime { get; set; }
		[DataMember]
		public string? UserDeltaLink { get; set; }
		[DataMember]
		public DateTime? LastSync { get; set; }
		[DataMember]
		public string? UserMapping { get; set; }
		[DataMember]
		public string? SyncErrorMessage { get; set; }
		[DataMember]
		public bool ImportProfilePictures { get; set; }
		[DataMember]
		public EntraIDCloud Cloud { get; set; }
	}	
}
