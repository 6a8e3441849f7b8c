using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// ByteTable format for PRS user table also known as ID table
    /// </summary>
	public class PRSUserTable : IValidatableObject
	{

        /// <summary>
        /// The index of the row of the byte table - should be a 1 indexed value
        /// </summary>
		[Key]
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int UserId { get; set; }

        /// <summary>
        /// The CustomerId that the row belongs in.  There is a one-to-many relationship between a customer and the existing byte tables
        /// </summary>
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int CustomerId { get; set; }

        /// <summary>
        /// The panel Id or panel serial number in HEX format
        /// </summary>
		[Range(1, int.MaxValue)]
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		public int PanelId { get; set; }

        /// <summary>
        /// The extra security code of a credential normally printed on a card
        /// </summary>
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		[Range(0, 255, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		public int? SiteCode { get; set; }

        /// <summary>
        /// The primary card number of a credential normally printed on a card
        /// </summary>
		[Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
		[Range(1, uint.MaxValue, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		public int? CardNumber { get; set; }

        /// <summary>
        /// Our APIs do not allow unsigned ints to be passed so this is a convenience property to access the unsigned version of the value as read from the panel.
        /// </summary>
        public uint? UnsignedCardNumber => (uint?)CardNumber;

        /// <summary>
        /// Used for Card Activation Date.  This is the date the card is valid from
        /// </summary>
		public System.DateTime? StartedOn { get; set; }

        /// <summary>
        /// Used to Expire a Card.  This is the date the card expires.
        /// </summary>
		public System.DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// Time zone for reader 1
        /// </summary>
		public int? TimeZoneReader1 { get; set; }

        /// <summary>
        /// Time zone for reader 2
        /// </summary>
		public int? TimeZoneReader2 { get; set; }

        /// <summary>
        /// Time zone for reader 3
        /// </summary>
		public int? TimeZoneReader3 { get; set; }

        /// <summary>
        /// Time zone for reader 4
        /// </summary>
		public int? TimeZoneReader4 { get; set; }

        /// <summary>
        /// Time zone for reader 5
        /// </summary>
		public int? TimeZoneReader5 { get; set; }

        /// <summary>
        /// Time zone for reader 6
        /// </summary>
		public int? TimeZoneReader6 { get; set; }

        /// <summary>
        /// Time zone for reader 7
        /// </summary>
		public int? TimeZoneReader7 { get; set; }

        /// <summary>
        /// Time zone for reader 8
        /// </summary>
		public int? TimeZoneReader8 { get; set; }

        /// <summary>
        /// Holiday group for reader 1
        /// </summary>
		public int? UserHolidayGroupReader1 { get; set; }

        /// <summary>
        /// Holiday group for reader 2
        /// </summary>
		public int? UserHolidayGroupReader2 { get; set; }

        /// <summary>
        /// Holiday group for reader 3
        /// </summary>
		public int? UserHolidayGroupReader3 { get; set; }

        /// <summary>
        /// Holiday group for reader 4
        /// </summary>
		public int? UserHolidayGroupReader4 { get; set; }

        /// <summary>
        /// Holiday group for reader 5
        /// </summary>
		public int? UserHolidayGroupReader5 { get; set; }

        /// <summary>
        /// Holiday group for reader 6
        /// </summary>
		public int? UserHolidayGroupReader6 { get; set; }

        /// <summary>
        /// Holiday group for reader 7
        /// </summary>
		public int? UserHolidayGroupReader7 { get; set; }

        /// <summary>
        /// Holiday group for reader 8
        /// </summary>
		public int? UserHolidayGroupReader8 { get; set; }

        /// <summary>
        /// Reader access rights for reader 1
        /// </summary>
		public int? ActionReader1 { get; set; }

        /// <summary>
        /// Reader access rights for reader 2
        /// </summary>
		public int? ActionReader2 { get; set; }

        /// <summary>
        /// Reader access rights for reader 3
        /// </summary>
		public int? ActionReader3 { get; set; }

        /// <summary>
        /// Reader access rights for reader 4
        /// </summary>
		public int? ActionReader4 { get; set; }

        /// <summary>
        /// Reader access rights for reader 5
        /// </summary>
		public int? ActionReader5 { get; set; }

        /// <summary>
        /// Reader access rights for reader 6
        /// </summary>
		public int? ActionReader6 { get; set; }

        /// <summary>
        /// Reader access rights for reader 7
        /// </summary>
		public int? ActionReader7 { get; set; }

        /// <summary>
        /// Reader access rights for reader 8
        /// </summary>
		public int? ActionReader8 { get; set; }

        /// <summary>
        /// Pin number to be used when card is presented to a reader with keypad - User must Key in Pin number followed by #
        /// </summary>
		[Range(1, 999999999, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
		public int? UserPinNumber { get; set; }

        /// <summary>
        /// Security Level
        /// </summary>
		public int SecurityLevel { get; set; }		/* Security level */

        /// <summary>
        /// Privileges - Master card is attribute given to frontline admins or high privelege users
        /// </summary>
		public bool IsMaster { get; set; }

        /// <summary>
        /// Privileges - Supervisor card is attribute given to middle management or medium privelege users
        /// </summary>
		public bool IsSupervisor { get; set; }

        /// <summary>
        /// Privileges - Security card is attribute given to security officers or low privelege users
        /// </summary>
		public bool IsSecurity { get; set; }

        /// <summary>
        /// Special Attribute to enable First Card In for certain credentials.  The controller must also be properly configured for enabling First Card In support
        /// </summary>
		public bool FirstCardInEnabled { get; set; }

        /// <summary>
        /// Special Attribute to handicap open for certain users. The controller must also be properly configured for enabling Handicap Open support
        /// </summary>
		public bool HandicapOpener { get; set; }

        /// <summary>
        /// Special Attribute to disengage the emergency alarm by presenting credential 3 times
        /// </summary>
		public bool CanTripleSwipe { get; set; }

        /// <summary>
        /// Special Attribute to disengage the emergency alarm by presenting credential once
        /// </summary>
		public bool CanDisengageEmergencyAlarm { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 1
        /// </summary>
		public int? UserHolidayGroupFloor1 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 2
        /// </summary>
		public int? UserHolidayGroupFloor2 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 3
        /// </summary>
		public int? UserHolidayGroupFloor3 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 4
        /// </summary>
		public int? UserHolidayGroupFloor4 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 5
        /// </summary>
		public int? UserHolidayGroupFloor5 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 6
        /// </summary>
		public int? UserHolidayGroupFloor6 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 7
        /// </summary>
		public int? UserHolidayGroupFloor7 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 8
        /// </summary>
		public int? UserHolidayGroupFloor8 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 9
        /// </summary>
		public int? UserHolidayGroupFloor9 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 10
        /// </summary>
		public int? UserHolidayGroupFloor10 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 11
        /// </summary>
		public int? UserHolidayGroupFloor11 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 12
        /// </summary>
		public int? UserHolidayGroupFloor12 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 13
        /// </summary>
		public int? UserHolidayGroupFloor13 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 14
        /// </summary>
		public int? UserHolidayGroupFloor14 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 15
        /// </summary>
		public int? UserHolidayGroupFloor15 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 16
        /// </summary>
		public int? UserHolidayGroupFloor16 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 17
        /// </summary>
		public int? UserHolidayGroupFloor17 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 18
        /// </summary>
		public int? UserHolidayGroupFloor18 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 19
        /// </summary>
		public int? UserHolidayGroupFloor19 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 20
        /// </summary>
		public int? UserHolidayGroupFloor20 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 21
        /// </summary>
		public int? UserHolidayGroupFloor21 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 22
        /// </summary>
		public int? UserHolidayGroupFloor22 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 23
        /// </summary>
		public int? UserHolidayGroupFloor23 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 24
        /// </summary>
		public int? UserHolidayGroupFloor24 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 25
        /// </summary>
		public int? UserHolidayGroupFloor25 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 26
        /// </summary>
		public int? UserHolidayGroupFloor26 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 27
        /// </summary>
		public int? UserHolidayGroupFloor27 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 28
        /// </summary>
		public int? UserHolidayGroupFloor28 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 29
        /// </summary>
		public int? UserHolidayGroupFloor29 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 30
        /// </summary>
		public int? UserHolidayGroupFloor30 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 31
        /// </summary>
		public int? UserHolidayGroupFloor31 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 32
        /// </summary>
		public int? UserHolidayGroupFloor32 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 33
        /// </summary>
		public int? UserHolidayGroupFloor33 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 34
        /// </summary>
		public int? UserHolidayGroupFloor34 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 35
        /// </summary>
		public int? UserHolidayGroupFloor35 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 36
        /// </summary>
		public int? UserHolidayGroupFloor36 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 37
        /// </summary>
		public int? UserHolidayGroupFloor37 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 38
        /// </summary>
		public int? UserHolidayGroupFloor38 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 39
        /// </summary>
		public int? UserHolidayGroupFloor39 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 40
        /// </summary>
		public int? UserHolidayGroupFloor40 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 41
        /// </summary>
		public int? UserHolidayGroupFloor41 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 42
        /// </summary>
		public int? UserHolidayGroupFloor42 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 43
        /// </summary>
		public int? UserHolidayGroupFloor43 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 44
        /// </summary>
		public int? UserHolidayGroupFloor44 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 45
        /// </summary>
		public int? UserHolidayGroupFloor45 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 46
        /// </summary>
		public int? UserHolidayGroupFloor46 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 47
        /// </summary>
		public int? UserHolidayGroupFloor47 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 48
        /// </summary>
		public int? UserHolidayGroupFloor48 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 49
        /// </summary>
		public int? UserHolidayGroupFloor49 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 50
        /// </summary>
		public int? UserHolidayGroupFloor50 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 51
        /// </summary>
		public int? UserHolidayGroupFloor51 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 52
        /// </summary>
		public int? UserHolidayGroupFloor52 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 53
        /// </summary>
		public int? UserHolidayGroupFloor53 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 54
        /// </summary>
		public int? UserHolidayGroupFloor54 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 55
        /// </summary>
		public int? UserHolidayGroupFloor55 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 56
        /// </summary>
		public int? UserHolidayGroupFloor56 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 57
        /// </summary>
		public int? UserHolidayGroupFloor57 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 58
        /// </summary>
		public int? UserHolidayGroupFloor58 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 59
        /// </summary>
		public int? UserHolidayGroupFloor59 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 60
        /// </summary>
		public int? UserHolidayGroupFloor60 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 61
        /// </summary>
		public int? UserHolidayGroupFloor61 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 62
        /// </summary>
		public int? UserHolidayGroupFloor62 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 63
        /// </summary>
		public int? UserHolidayGroupFloor63 { get; set; }

        /// <summary>
        /// Floor Hol_Grp and controlled floor setting - Holiday Group associated with Floor 64
        /// </summary>
		public int? UserHolidayGroupFloor64 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 1
        /// </summary>
		public int? TimeZoneFloor1 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 2
        /// </summary>
		public int? TimeZoneFloor2 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 3
        /// </summary>
		public int? TimeZoneFloor3 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 4
        /// </summary>
		public int? TimeZoneFloor4 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 5
        /// </summary>
		public int? TimeZoneFloor5 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 6
        /// </summary>
		public int? TimeZoneFloor6 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 7
        /// </summary>
		public int? TimeZoneFloor7 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 8
        /// </summary>
		public int? TimeZoneFloor8 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 9
        /// </summary>
		public int? TimeZoneFloor9 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 10
        /// </summary>
		public int? TimeZoneFloor10 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 11
        /// </summary>
		public int? TimeZoneFloor11 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 12
        /// </summary>
		public int? TimeZoneFloor12 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 13
        /// </summary>
		public int? TimeZoneFloor13 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 14
        /// </summary>
		public int? TimeZoneFloor14 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 15
        /// </summary>
		public int? TimeZoneFloor15 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 16
        /// </summary>
		public int? TimeZoneFloor16 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 17
        /// </summary>
		public int? TimeZoneFloor17 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 18
        /// </summary>
		public int? TimeZoneFloor18 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 19
        /// </summary>
		public int? TimeZoneFloor19 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 20
        /// </summary>
		public int? TimeZoneFloor20 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 21
        /// </summary>
		public int? TimeZoneFloor21 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 22
        /// </summary>
		public int? TimeZoneFloor22 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 23
        /// </summary>
		public int? TimeZoneFloor23 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 24
        /// </summary>
		public int? TimeZoneFloor24 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 25
        /// </summary>
		public int? TimeZoneFloor25 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 26
        /// </summary>
		public int? TimeZoneFloor26 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 27
        /// </summary>
		public int? TimeZoneFloor27 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 28
        /// </summary>
		public int? TimeZoneFloor28 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 29
        /// </summary>
		public int? TimeZoneFloor29 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 30
        /// </summary>
		public int? TimeZoneFloor30 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 31
        /// </summary>
		public int? TimeZoneFloor31 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 32
        /// </summary>
		public int? TimeZoneFloor32 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 33
        /// </summary>
		public int? TimeZoneFloor33 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 34
        /// </summary>
		public int? TimeZoneFloor34 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 35
        /// </summary>
		public int? TimeZoneFloor35 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 36
        /// </summary>
		public int? TimeZoneFloor36 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 37
        /// </summary>
		public int? TimeZoneFloor37 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 38
        /// </summary>
		public int? TimeZoneFloor38 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 39
        /// </summary>
		public int? TimeZoneFloor39 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 40
        /// </summary>
		public int? TimeZoneFloor40 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 41
        /// </summary>
		public int? TimeZoneFloor41 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 42
        /// </summary>
		public int? TimeZoneFloor42 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 43
        /// </summary>
		public int? TimeZoneFloor43 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 44
        /// </summary>
		public int? TimeZoneFloor44 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 45
        /// </summary>
		public int? TimeZoneFloor45 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 46
        /// </summary>
		public int? TimeZoneFloor46 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 47
        /// </summary>
		public int? TimeZoneFloor47 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 48
        /// </summary>
		public int? TimeZoneFloor48 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 49
        /// </summary>
		public int? TimeZoneFloor49 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 50
        /// </summary>
		public int? TimeZoneFloor50 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 51
        /// </summary>
		public int? TimeZoneFloor51 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 52
        /// </summary>
		public int? TimeZoneFloor52 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 53
        /// </summary>
		public int? TimeZoneFloor53 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 54
        /// </summary>
		public int? TimeZoneFloor54 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 55
        /// </summary>
		public int? TimeZoneFloor55 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 56
        /// </summary>
		public int? TimeZoneFloor56 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 57
        /// </summary>
		public int? TimeZoneFloor57 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 58
        /// </summary>
		public int? TimeZoneFloor58 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 59
        /// </summary>
		public int? TimeZoneFloor59 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 60
        /// </summary>
		public int? TimeZoneFloor60 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 61
        /// </summary>
		public int? TimeZoneFloor61 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 62
        /// </summary>
		public int? TimeZoneFloor62 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 63
        /// </summary>
		public int? TimeZoneFloor63 { get; set; }

        /// <summary>
        /// Floor Time_Zone and controlled floor setting - Time Zone Zone associated with Floor 64
        /// </summary>
		public int? TimeZoneFloor64 { get; set; }

        /// <summary>
        /// Start date for reader 1
        /// </summary>
		public System.DateTime? Reader1StartedOn { get; set; }

        /// <summary>
        /// End date for reader 1
        /// </summary>
		public System.DateTime? Reader1ExpiresOn { get; set; }

        /// <summary>
        /// Start date for reader 2 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader2StartedOn { get; set; }

        /// <summary>
        /// End date for reader 2 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader2ExpiresOn { get; set; }

        /// <summary>
        /// Start date for reader 3 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader3StartedOn { get; set; }

        /// <summary>
        /// End date for reader 3 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader3ExpiresOn { get; set; }

        /// <summary>
        /// Start date for reader 4 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader4StartedOn { get; set; }

        /// <summary>
        /// End date for reader 4 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader4ExpiresOn { get; set; }

        /// <summary>
        /// Start date for reader 5 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader5StartedOn { get; set; }

        /// <summary>
        /// End date for reader 5 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader5ExpiresOn { get; set; }

        /// <summary>
        /// Start date for reader 6 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader6StartedOn { get; set; }

        /// <summary>
        /// End date for reader 6 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader6ExpiresOn { get; set; }

        /// <summary>
        /// Start date for reader 7 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader7StartedOn { get; set; }

        /// <summary>
        /// End date for reader 7 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader7ExpiresOn { get; set; }

        /// <summary>
        /// Start date for reader 8 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader8StartedOn { get; set; }

        /// <summary>
        /// End date for reader 8 - if this is different than reader 1 then it is a sepcial access user
        /// </summary>
		public System.DateTime? Reader8ExpiresOn { get; set; }

        /// <summary>
        /// Validation method to apply validation logic over and above the simple attribute validation using data annotations
        /// </summary>
        /// <param name="validationContext">Information about where the validation is happening</param>
        /// <returns>Validation failures that indicate why the data is not good enough to save</returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			// Rows here get no cross-field checks, so they pass or fail on the attribute ranges
			// and Required markers alone.
			var results = new List<ValidationResult>();
			// An empty list means this step reports no failures.
			return results;
		}
	}


}
