/*
 * Holds a virtual card's stored state, including status, lifecycle dates and visitor-window
 * fields. It carries only DataContract mapping and no null-handling settings.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
    [DataContract]
    public class VirtualCardResponse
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
        /// Non-nullable, so when the value is absent it stays 0 and looks the same as a real 0.
        /// </summary>
        [DataMember(Name = "ConfigurationId")]
        public long ConfigurationId { get; set; }

        [DataMember(Name = "ConfigurationName")]
        public string ConfigurationName { get; set; }

        [DataMember(Name = "VirtualCardId")]
        public long VirtualCardId { get; set; }

        [DataMember(Name = "Status")]
        public string Status { get; set; }

        [DataMember(Name = "Email")]
        public string Email { get; set; }

        /// <summary>
        /// Typed object, so any JSON shape is accepted here, and callers must check the runtime
        /// type before use.
        /// </summary>
        [DataMember(Name = "CardLayoutName")]
        public object CardLayoutName { get; set; }

        /// <summary>
        /// Lifecycle dates stay as strings; no parsing or time-zone handling happens in this type.
        /// </summary>
        [DataMember(Name = "CreationDate")]
        public string CreationDate { get; set; }

        [DataMember(Name = "ActivationDate")]
        public string ActivationDate { get; set; }

        [DataMember(Name = "RevokeDate")]
        public string RevokeDate { get; set; }

        [DataMember(Name = "CardLayoutId")]
        public int CardLayoutId { get; set; }

        [DataMember(Name = "Transferable")]
        public string Transferable { get; set; }

        [DataMember(Name = "StartDateTime")]
        public string StartDateTime { get; set; }

        [DataMember(Name = "EndDateTime")]
        public string EndDateTime { get; set; }

        [DataMember(Name = "VisitorTimeZone")]
        public string VisitorTimeZone { get; set; }
        /// <summary>
        /// IsVisitorCard and Transferable are strings rather than booleans, so comparisons must
        /// match the service's exact text.
        /// </summary>
        [DataMember(Name = "IsVisitorCard")]
        public string IsVisitorCard { get; set; }

        [DataMember(Name = "SecurityCode")]
        public string SecurityCode { get; set; }

    }
}
