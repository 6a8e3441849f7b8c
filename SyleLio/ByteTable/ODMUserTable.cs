/*
 * Describes one user record: card credential, PIN, a time zone and holiday group for each of eight
 * readers, role flags and a security level, all serialized as a data contract. Its checks come
 * only from the DataAnnotations attributes, because Validate adds no results of its own.
 */
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    [DataContract]
    public class ODMUserTable : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

        /// <summary>
        /// Required on a non-nullable int always passes, so it is the Range starting at 1 that
        /// rejects 0 and negative ids.
        /// </summary>
        [Key]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Range(1, Int32.MaxValue)]
        [DataMember]
        public int UserId { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Range(1, Int32.MaxValue)]
        [DataMember]
        public int CustomerId { get; set; }


        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Range(1, Int32.MaxValue)]
        [DataMember]
        public int PanelId { get; set; }

        /// <summary>
        /// Required rejects a null value here. Range keeps the site code within 0–255, so it fits
        /// in one byte.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 255, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int? SiteCode { get; set; }

        /// <summary>
        /// Range(1, UInt32.MaxValue) binds to the double overload, so the int is compared with
        /// 4294967295. Any positive int passes, while 0 and negative values fail.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [Range(1, UInt32.MaxValue, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int? CardNumber { get; set; }

        // ODM will pass 32 bit number since NCE accepts only 32 bit number
        [IgnoreDataMember]
        public uint? UnsignedCardNumber
        {
            // The cast reinterprets the bits in an unchecked context, so -1 becomes 4294967295,
            // and null stays null.
            get { return (uint?)CardNumber; }
        }

        [DataMember]
        public DateTime? StartedOn { get; set; }

        [DataMember]
        public DateTime? ExpiresOn { get; set; }


        /// <summary>
        /// RangeAttribute accepts null, so an unset reader time zone passes, and a set value must
        /// be 0–254. The same rule holds for all eight reader time zone properties.
        /// </summary>
        [Range(0d, 254d)]
        [DataMember]
        public int? TimeZoneReader1 { get; set; }

        [Range(0d, 254d)]
        [DataMember]
        public int? TimeZoneReader2 { get; set; }

        [Range(0d, 254d)]
        [DataMember]
        public int? TimeZoneReader3 { get; set; }

        [Range(0d, 254d)]
        [DataMember]
        public int? TimeZoneReader4 { get; set; }

        [Range(0d, 254d)]
        [DataMember]
        public int? TimeZoneReader5 { get; set; }

        [Range(0d, 254d)]
        [DataMember]
        public int? TimeZoneReader6 { get; set; }

        [Range(0d, 254d)]
        [DataMember]
        public int? TimeZoneReader7 { get; set; }

        [Range(0d, 254d)]
        [DataMember]
        public int? TimeZoneReader8 { get; set; }

        /// <summary>
        /// When set, a reader's holiday group must be 0–49. The same rule holds for all eight
        /// readers.
        /// </summary>
        [Range(0d, 49d)]
        [DataMember]
        public int? UserHolidayGroupReader1 { get; set; }

        [Range(0d, 49d)]
        [DataMember]
        public int? UserHolidayGroupReader2 { get; set; }

        [Range(0d, 49d)]
        [DataMember]
        public int? UserHolidayGroupReader3 { get; set; }

        [Range(0d, 49d)]
        [DataMember]
        public int? UserHolidayGroupReader4 { get; set; }

        [Range(0d, 49d)]
        [DataMember]
        public int? UserHolidayGroupReader5 { get; set; }

        [Range(0d, 49d)]
        [DataMember]
        public int? UserHolidayGroupReader6 { get; set; }

        [Range(0d, 49d)]
        [DataMember]
        public int? UserHolidayGroupReader7 { get; set; }

        [Range(0d, 49d)]
        [DataMember]
        public int? UserHolidayGroupReader8 { get; set; }

        /// <summary>
        /// When set, the PIN has at most nine digits, and 0 fails this range.
        /// </summary>
        [Range(1, 999999999, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        public int? UserPinNumber { get; set; }

        /// <summary>
        /// The flags default to false when they are not sent. SecurityLevel has no range check.
        /// </summary>
        [DataMember]
        public bool IsMaster {  get; set; }

        [DataMember]
        public bool IsSupervisor {  get; set; }

        [DataMember]
        public bool IsSecurity { get; set; }

        [DataMember]
        public bool FirstCardInEnabled {  get; set; }

        [DataMember]
        public bool HandicapOpener { get; set; }

        [DataMember]
        public bool CanTripleSwipe {  get; set; }

        [DataMember]
        public bool CanDisengageEmergencyAlarm {  get; set; }

        [DataMember]
        public int SecurityLevel {  get; set; }
    }
}
