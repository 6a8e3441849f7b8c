/*
 * Language is read from the "Message" key, not a "language" key.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
	[DataContract]
	public class StidGetLanguage
	{
		[DataMember(Name = "Message")]
		public string? Language { get; set; }
	}
}
