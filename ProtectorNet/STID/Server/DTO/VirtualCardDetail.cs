/*
 * Holds a virtual card's holder, configuration, site and visitor-window fields for JSON exchange.
 * Wire names come from the DataMember attributes.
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
        public string FirstName { get; set; }

        [DataMember(Name = "LastName")]
        public string LastName { get; set; }

        [DataMember(Name = "PhoneNumber")]
        public string PhoneNumber { get; set; }

        [DataMember(Name = "PrivateorStidId")]
        public string PrivateorStidId { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset drops it from the JSON instead of sending 0.
        /// </summary>
        [DataMember(Name = "ConfigurationId")]
        public long? ConfigurationId { get; set; }

        [DataMember(Name = "VirtualCardId")]
        public long? VirtualCardId { get; set; }

        [DataMember(Name = "Email")]
        public string Email { get; set; }

        /// <summary>
        /// accessToken and siteId use lower-camel wire names, unlike the other members, so the
        /// exact casing must be kept when renaming.
        /// </summary>
        [DataMember(Name = "accessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Not nullable, so it is always written, as 0 when never set.
        /// </summary>
        [DataMember(Name = "siteId")]
        public long SiteId { get; set; }
        [DataMember(Name = "PhotoName")]
        public string PhotoName { get; set; }
        [DataMember(Name = "CardLayoutName")]
        public string CardLayoutName { get; set; }

        [DataMember(Name = "Transferable")]
        public string Transferable { get; set; }
        /// <summary>
        /// Start, end and time zone travel as raw strings; nothing here checks their format or that
        /// the end follows the start.
        /// </summary>
        [DataMember(Name = "StartDateTime")]
        public string StartDateTime { get; set; }
        [DataMember(Name = "EndDateTime")]
        public string EndDateTime { get; set; }
        [DataMember(Name = "VisitorTimeZone")]
        public string VisitorTimeZone { get; set; }
        [DataMember(Name = "SecurityCode")]
        public string SecurityCode { get; set; }

    }
}
