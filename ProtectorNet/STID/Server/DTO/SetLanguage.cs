/*
 * Request body that sends a language value together with an access token under lowercase keys.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
	[DataContract]
	public class SetLanguage
	{
		[DataMember(Name = "language")]
		public string? Language { get; set; }

		[DataMember(Name = "accessToken")]
		public string? AccessToken { get; set; }
	}
}
