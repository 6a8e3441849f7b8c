/*
 * Card record returned by GetVirtualCard and GetVirtualCardList. Unlike VirtualCardDetail,
 * ConfigurationId and VirtualCardId are non-nullable and read as zero when absent. Dates stay
 * strings, and SecurityCode is a string here but a long in the request types.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.STID.Server.DTO
{
    [DataContract]
    public class VirtualCardResponse
    {
        [DataMember(Name = "FirstName")]
        public string? FirstName { get; set; }
        [DataMember(Name = "LastName")]
        public string? LastName { get; set; }
        [DataMember(Name = "PhoneNumber")]
        public string? PhoneNumber { get; set; }
        [DataMember(Name = "PrivateorStidId")]
        public string? PrivateorStidId { get; set; }
        [DataMember(Name = "ConfigurationId")]
        public long ConfigurationId { get; set; }
        [DataMember(Name = "ConfigurationName")]
        public string? ConfigurationName { get; set; }
        [DataMember(Name = "VirtualCardId")]
        public long VirtualCardId { get; set; }
        [DataMember(Name = "Status")]
        public string? Status { get; set; }
        [DataMember(Name = "Email")]
        public string? Email { get; set; }
        /// <summary>
        /// Typed object, so any JSON value binds here, whether string, number or null, unlike the
        /// string layout name in VirtualCardDetail.
        /// </summary>
        [DataMember(Name = "CardLayoutName")]
        public object? CardLayoutName { get; set; }
        [DataMember(Name = "CreationDate")]
        public string? CreationDate { get; set; }
        [DataMember(Name = "ActivationDate")]
        public string? ActivationDate { get; set; }
        [DataMember(Name = "RevokeDate")]
        public string? RevokeDate { get; set; }
        /// <summary>
        /// An int, not a long like the other ids, so values outside Int32 range cannot be read into
        /// it.
        /// </summary>
        [DataMember(Name = "CardLayoutId")]
        public int CardLayoutId { get; set; }
        [DataMember(Name = "Transferable")]
        public string? Transferable { get; set; }
        [DataMember(Name = "StartDateTime")]
        public string? StartDateTime { get; set; }
        [DataMember(Name = "EndDateTime")]
        public string? EndDateTime { get; set; }
        [DataMember(Name = "VisitorTimeZone")]
        public string? VisitorTimeZone { get; set; }
        /// <summary>
        /// A string rather than a bool, so the flag's text is kept exactly as received.
        /// </summary>
        [DataMember(Name = "IsVisitorCard")]
        public string? IsVisitorCard { get; set; }
        [DataMember(Name = "SecurityCode")]
        public string? SecurityCode { get; set; }
    }
}
