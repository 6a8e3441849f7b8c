/*
 * Request body for creating or editing a virtual card: holder details, configuration, validity
 * window and access token. Json.NET skips null members when serializing, so only the fields that
 * are set are sent. SiteId is non-nullable and is therefore always written, as zero if never
 * assigned.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
	[DataContract]
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class VirtualCardDetail
    {
        [DataMember(Name = "FirstName")]
        public string? FirstName { get; set; }
        [DataMember(Name = "LastName")]
        public string? LastName { get; set; }
        [DataMember(Name = "PhoneNumber")]
        public string? PhoneNumber { get; set; }
        /// <summary>
        /// The key is spelled "PrivateorStidId" exactly, and the response type uses the same
        /// spelling.
        /// </summary>
        [DataMember(Name = "PrivateorStidId")]
        public string? PrivateorStidId { get; set; }
        [DataMember(Name = "ConfigurationId")]
        public long? ConfigurationId { get; set; }
        [DataMember(Name = "VirtualCardId")]
        public long? VirtualCardId { get; set; }
        [DataMember(Name = "Email")]
        public string? Email { get; set; }
        /// <summary>
        /// accessToken and siteId use lowercase keys, while every other key here is PascalCase.
        /// </summary>
        [DataMember(Name = "accessToken")]
        public string? AccessToken { get; set; }
        [DataMember(Name = "siteId")]
        public long SiteId { get; set; }
        [DataMember(Name = "PhotoName")]
        public string? PhotoName { get; set; }
        [DataMember(Name = "CardLayoutName")]
        public string? CardLayoutName { get; set; }
        [DataMember(Name = "Transferable")]
        public string? Transferable { get; set; }
        /// <summary>
        /// Start and end times travel as plain strings, so no date format or parsing is applied in
        /// this type.
        /// </summary>
        [DataMember(Name = "StartDateTime")]
        public string? StartDateTime { get; set; }
        [DataMember(Name = "EndDateTime")]
        public string? EndDateTime { get; set; }
        [DataMember(Name = "VisitorTimeZone")]
        public string? VisitorTimeZone { get; set; }
        [DataMember(Name = "SecurityCode")]
        public long? SecurityCode { get; set; }
    }
}
