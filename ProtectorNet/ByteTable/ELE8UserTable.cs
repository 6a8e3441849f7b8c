/*
 * Holds one user row of a panel's user table as a plain data-annotated record. It carries the
 * user, customer and panel keys, a site code and card number, and an optional start and expiry. It
 * also has one holiday-group value and one time-zone value for each of 64 floors, a PIN, a set of
 * permission flags and a security level. All of its validation comes from attributes, because its
 * own Validate adds no results, and error texts come from the Validation resource type. The user
 * collection groups these rows, counts distinct site codes and sorts rows by site code and then by
 * UnsignedCardNumber.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Implements IValidatableObject, so Validator calls Validate once the property attributes
    /// pass. Validate returns an empty list, so the attribute rules below are the whole per-row
    /// check.
    /// </summary>
    public class ELE8UserTable : IValidatableObject
    {
        /// <summary>
        /// Key marks UserId as the identity member. Required can never fail on a non-nullable int
        /// because the value is never null, so Range does the real work: the default 0 fails and
        /// any value from 1 up passes.
        /// </summary>
        [Key]
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int UserId
        {
            get; set;
        }

        /// <summary>
        /// Same rule as UserId: the value must be 1 or more, and Required has no effect on the
        /// non-nullable int. Range names no error resource here, so its default message is used.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int CustomerId
        {
            get; set;
        }

        /// <summary>
        /// PanelId follows the same 1-or-more rule. Both collections check that every row carries
        /// the first row's PanelId, and their panelId constructors write it into placeholder rows
        /// by casting a uint to int.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int PanelId
        {
            get; set;
        }

        /// <summary>
        /// SiteCode is nullable, so Required does reject a missing value here, and Range keeps it
        /// within 0 to 255, the range of one byte. The user collection sorts on it first and counts
        /// its distinct non-null values against a limit of 90.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int? SiteCode
        {
            get; set;
        }

        /// <summary>
        /// CardNumber must be present and at least 1. The upper bound is uint.MaxValue given as a
        /// double, which an int can never exceed, so the accepted range is in effect 1 to
        /// int.MaxValue.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [Range(1d, uint.MaxValue, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int? CardNumber
        {
            get; set;
        }

        /// <summary>
        /// Read-only view of CardNumber as a nullable uint. Null stays null, and any value that
        /// passes the Range check converts unchanged, so 1234 stays 1234. The user collection uses
        /// it as the sort key after SiteCode.
        /// </summary>
        public uint? UnsignedCardNumber
        {
            get
            { 
                return (uint?)CardNumber;
            }
        }

        /// <summary>
        /// Optional start of the user's validity. No attribute or Validate rule checks it, or its
        /// order against ExpiresOn.
        /// </summary>
        public DateTime? StartedOn
        {
            get; set;
        }

        /// <summary>
        /// Optional end of validity. The user collection's panelId constructor fills it in for its
        /// placeholder row, and nothing here compares it with StartedOn.
        /// </summary>
        public DateTime? ExpiresOn
        {
            get; set;
        }

        /// <summary>
        /// One holiday-group value per floor, from floor 1 to floor 64. Each is a plain int with no
        /// validation attribute, so floors that are never set stay 0.
        /// </summary>
        public int UserHolidayGroupFloor1
        {
            get; set;
        }
        public int UserHolidayGroupFloor2
        {
            get; set;
        }
        public int UserHolidayGroupFloor3
        {
            get; set;
        }
        public int UserHolidayGroupFloor4
        {
            get; set;
        }
        public int UserHolidayGroupFloor5
        {
            get; set;
        }
        public int UserHolidayGroupFloor6
        {
            get; set;
        }
        public int UserHolidayGroupFloor7
        {
            get; set;
        }
        public int UserHolidayGroupFloor8
        {
            get; set;
        }
        public int UserHolidayGroupFloor9
        {
            get; set;
        }
        public int UserHolidayGroupFloor10
        {
            get; set;
        }
        public int UserHolidayGroupFloor11
        {
            get; set;
        }
        public int UserHolidayGroupFloor12
        {
            get; set;
        }
        public int UserHolidayGroupFloor13
        {
            get; set;
        }
        public int UserHolidayGroupFloor14
        {
            get; set;
        }
        public int UserHolidayGroupFloor15
        {
            get; set;
        }
        public int UserHolidayGroupFloor16
        {
            get; set;
        }
        public int UserHolidayGroupFloor17
        {
            get; set;
        }
        public int UserHolidayGroupFloor18
        {
            get; set;
        }
        public int UserHolidayGroupFloor19
        {
            get; set;
        }
        public int UserHolidayGroupFloor20
        {
            get; set;
        }
        public int UserHolidayGroupFloor21
        {
            get; set;
        }
        public int UserHolidayGroupFloor22
        {
            get; set;
        }
        public int UserHolidayGroupFloor23
        {
            get; set;
        }
        public int UserHolidayGroupFloor24
        {
            get; set;
        }
        public int UserHolidayGroupFloor25
        {
            get; set;
        }
        public int UserHolidayGroupFloor26
        {
            get; set;
        }
        public int UserHolidayGroupFloor27
        {
            get; set;
        }
        public int UserHolidayGroupFloor28
        {
            get; set;
        }
        public int UserHolidayGroupFloor29
        {
            get; set;
        }
        public int UserHolidayGroupFloor30
        {
            get; set;
        }
        public int UserHolidayGroupFloor31
        {
            get; set;
        }
        public int UserHolidayGroupFloor32
        {
            get; set;
        }
        public int UserHolidayGroupFloor33
        {
            get; set;
        }
        public int UserHolidayGroupFloor34
        {
            get; set;
        }
        public int UserHolidayGroupFloor35
        {
            get; set;
        }
        public int UserHolidayGroupFloor36
        {
            get; set;
        }
        public int UserHolidayGroupFloor37
        {
            get; set;
        }
        public int UserHolidayGroupFloor38
        {
            get; set;
        }
        public int UserHolidayGroupFloor39
        {
            get; set;
        }
        public int UserHolidayGroupFloor40
        {
            get; set;
        }
        public int UserHolidayGroupFloor41
        {
            get; set;
        }
        public int UserHolidayGroupFloor42
        {
            get; set;
        }
        public int UserHolidayGroupFloor43
        {
            get; set;
        }
        public int UserHolidayGroupFloor44
        {
            get; set;
        }
        public int UserHolidayGroupFloor45
        {
            get; set;
        }
        public int UserHolidayGroupFloor46
        {
            get; set;
        }
        public int UserHolidayGroupFloor47
        {
            get; set;
        }
        public int UserHolidayGroupFloor48
        {
            get; set;
        }
        public int UserHolidayGroupFloor49
        {
            get; set;
        }
        public int UserHolidayGroupFloor50
        {
            get; set;
        }
        public int UserHolidayGroupFloor51
        {
            get; set;
        }
        public int UserHolidayGroupFloor52
        {
            get; set;
        }
        public int UserHolidayGroupFloor53
        {
            get; set;
        }
        public int UserHolidayGroupFloor54
        {
            get; set;
        }
        public int UserHolidayGroupFloor55
        {
            get; set;
        }
        public int UserHolidayGroupFloor56
        {
            get; set;
        }
        public int UserHolidayGroupFloor57
        {
            get; set;
        }
        public int UserHolidayGroupFloor58
        {
            get; set;
        }
        public int UserHolidayGroupFloor59
        {
            get; set;
        }
        public int UserHolidayGroupFloor60
        {
            get; set;
        }
        public int UserHolidayGroupFloor61
        {
            get; set;
        }
        public int UserHolidayGroupFloor62
        {
            get; set;
        }
        public int UserHolidayGroupFloor63
        {
            get; set;
        }
        public int UserHolidayGroupFloor64
        {
            get; set;
        }


        /// <summary>
        /// One time-zone value per floor, again floors 1 to 64. These are unvalidated and stay 0
        /// when not set.
        /// </summary>
        public int TimeZoneFloor1
        {
            get; set;
        }
        public int TimeZoneFloor2
        {
            get; set;
        }
        public int TimeZoneFloor3
        {
            get; set;
        }
        public int TimeZoneFloor4
        {
            get; set;
        }
        public int TimeZoneFloor5
        {
            get; set;
        }
        public int TimeZoneFloor6
        {
            get; set;
        }
        public int TimeZoneFloor7
        {
            get; set;
        }
        public int TimeZoneFloor8
        {
            get; set;
        }
        public int TimeZoneFloor9
        {
            get; set;
        }
        public int TimeZoneFloor10
        {
            get; set;
        }
        public int TimeZoneFloor11
        {
            get; set;
        }
        public int TimeZoneFloor12
        {
            get; set;
        }
        public int TimeZoneFloor13
        {
            get; set;
        }
        public int TimeZoneFloor14
        {
            get; set;
        }
        public int TimeZoneFloor15
        {
            get; set;
        }
        public int TimeZoneFloor16
        {
            get; set;
        }
        public int TimeZoneFloor17
        {
            get; set;
        }
        public int TimeZoneFloor18
        {
            get; set;
        }
        public int TimeZoneFloor19
        {
            get; set;
        }
        public int TimeZoneFloor20
        {
            get; set;
        }
        public int TimeZoneFloor21
        {
            get; set;
        }
        public int TimeZoneFloor22
        {
            get; set;
        }
        public int TimeZoneFloor23
        {
            get; set;
        }
        public int TimeZoneFloor24
        {
            get; set;
        }
        public int TimeZoneFloor25
        {
            get; set;
        }
        public int TimeZoneFloor26
        {
            get; set;
        }
        public int TimeZoneFloor27
        {
            get; set;
        }
        public int TimeZoneFloor28
        {
            get; set;
        }
        public int TimeZoneFloor29
        {
            get; set;
        }
        public int TimeZoneFloor30
        {
            get; set;
        }
        public int TimeZoneFloor31
        {
            get; set;
        }
        public int TimeZoneFloor32
        {
            get; set;
        }
        public int TimeZoneFloor33
        {
            get; set;
        }
        public int TimeZoneFloor34
        {
            get; set;
        }
        public int TimeZoneFloor35
        {
            get; set;
        }
        public int TimeZoneFloor36
        {
            get; set;
        }
        public int TimeZoneFloor37
        {
            get; set;
        }
        public int TimeZoneFloor38
        {
            get; set;
        }
        public int TimeZoneFloor39
        {
            get; set;
        }
        public int TimeZoneFloor40
        {
            get; set;
        }
        public int TimeZoneFloor41
        {
            get; set;
        }
        public int TimeZoneFloor42
        {
            get; set;
        }
        public int TimeZoneFloor43
        {
            get; set;
        }
        public int TimeZoneFloor44
        {
            get; set;
        }
        public int TimeZoneFloor45
        {
            get; set;
        }
        public int TimeZoneFloor46
        {
            get; set;
        }
        public int TimeZoneFloor47
        {
            get; set;
        }
        public int TimeZoneFloor48
        {
            get; set;
        }
        public int TimeZoneFloor49
        {
            get; set;
        }
        public int TimeZoneFloor50
        {
            get; set;
        }
        public int TimeZoneFloor51
        {
            get; set;
        }
        public int TimeZoneFloor52
        {
            get; set;
        }
        public int TimeZoneFloor53
        {
            get; set;
        }
        public int TimeZoneFloor54
        {
            get; set;
        }
        public int TimeZoneFloor55
        {
            get; set;
        }
        public int TimeZoneFloor56
        {
            get; set;
        }
        public int TimeZoneFloor57
        {
            get; set;
        }
        public int TimeZoneFloor58
        {
            get; set;
        }
        public int TimeZoneFloor59
        {
            get; set;
        }
        public int TimeZoneFloor60
        {
            get; set;
        }
        public int TimeZoneFloor61
        {
            get; set;
        }
        public int TimeZoneFloor62
        {
            get; set;
        }
        public int TimeZoneFloor63
        {
            get; set;
        }
        public int TimeZoneFloor64
        {
            get; set;
        }

        /// <summary>
        /// The PIN must fall between 1 and 999999999, so it has at most nine digits. There is no
        /// Required attribute, but as a non-nullable int it always has a value, and the default 0
        /// fails the range.
        /// </summary>
        [Range(1, 999999999, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int UserPinNumber { get; set; }

        /// <summary>
        /// The flags and SecurityLevel carry DataMember attributes but no validation attributes.
        /// IsMaster's false initializer equals the default every bool gets, so all flags start
        /// false.
        /// </summary>
        [DataMember]
        public bool IsMaster { get; set; } = false;

        [DataMember]
        public bool IsSupervisor { get; set; }

        [DataMember]
        public bool IsSecurity { get; set; }

        [DataMember]
        public bool FirstCardInEnabled { get; set; }

        [DataMember]
        public bool HandicapOpener { get; set; }

        [DataMember]
        public bool CanTripleSwipe { get; set; }


        [DataMember]
        public bool CanDisengageEmergencyAlarm { get; set; }

        /// <summary>
        /// Accepts any int; nothing in this class limits its range.
        /// </summary>
        [DataMember]
        public int SecurityLevel { get; set; }

        /// <summary>
        /// Returns a new empty list on every call, so object-level validation adds no errors beyond
        /// the attribute checks. No rule here ties fields such as StartedOn and ExpiresOn together.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return new List<ValidationResult>();
        }

    }
}
