using System;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Alarms
{
    using System.Xml.Serialization;

    /// <summary>
    /// Describes a type of an Alarm.
    /// Based on alarm_alarmType_e in SDK.
    /// </summary>
    public enum AlarmType : uint
    {
        /// <summary>
        /// Reserved
        /// </summary>
        [XmlEnumAttribute("Reserved")]        
        [FriendlyName("Reserved")]
        AlarmReserved = 0,

        /// <summary>
        /// External alarm
        /// </summary>
        [XmlEnumAttribute("External")]
        [FriendlyName("External")]
        AlarmExternal = 1,

        /// <summary>
        /// Sensor related alarm
        /// </summary>
        [XmlEnumAttribute("Sensor")]
        [FriendlyName("Sensor")]
        AlarmSensor = 2,

        /// <summary>
        /// Activity detection.
        /// </summary>
        [XmlEnumAttribute("ActivityDetection")]
        [FriendlyName("Activity Detection")]
        AlarmActivityDetection = 3,

        /// <summary>
        /// Video loss
        /// </summary>
        [XmlEnumAttribute("VideoLoss")]
        [FriendlyName("Video Loss")]
        AlarmVideoLoss = 4,

        /// <summary>
        /// Extreme Illumination
        /// </summary>
        [XmlEnumAttribute("ExtremeIllumination")]
        [FriendlyName("Extreme Illumination")]
        AlarmExtrimeIllumination = 5,

        /// <summary>
        /// Video re-connection
        /// </summary>
        [XmlEnumAttribute("VideoReconnection")]
        [FriendlyName("Reconnection")]
        AlarmVideoReconnection = 6,

        /// <summary>
        /// Device malfunction.
        /// </summary>
        [XmlEnumAttribute("DeviceMalfunction")]
        [FriendlyName("Malfunction")]
        AlarmDeviceMalfunction = 10,

        /// <summary>
        /// Device tampered.
        /// </summary>
        [XmlEnumAttribute("DeviceTamper")]
        [FriendlyName("Device Tamper")]
        AlarmDeviceTamper = 11,

        /// <summary>
        /// Bookmark with an external trigger
        /// </summary>
        [XmlEnumAttribute("ExternalBookmark")]
        [FriendlyName("External Bookmark")]
        AlarmExternalBookmark = 12,

        /// <summary>
        /// Video analytics alarms mask
        /// </summary>
        [XmlEnumAttribute("VideoAnalytics")]
        [FriendlyName("Video Analytics Alarm")]
        AlarmVaBit = 0x80000000,

        /// <summary>
        /// VA camera tamper
        /// </summary>
        [XmlEnumAttribute("CameraTamper")]
        [FriendlyName("Camera Tamper")]
        AlarmVaCameraTamper = AlarmVaBit + 0x11,

        /// <summary>
        /// VA bad quality
        /// </summary>
        [XmlEnumAttribute("BadQuality")]
        [FriendlyName("Bad Quality")]
        AlarmVaBadQuality = AlarmVaBit + 0x20,

        /// <summary>
        /// VA bad quality: saturated
        /// </summary>
        [XmlEnumAttribute("BadQualitySaturated")]
        [FriendlyName("Video too saturated")]
        AlarmVaBadQualitySaturated = AlarmVaBit + 0x21,

        /// <summary>
        /// VA bad quality: dark
        /// </summary>
        [XmlEnumAttribute("BadQualityDark")]
        [FriendlyName("Video too dark")]
        AlarmVaBadQualityDark = AlarmVaBit + 0x22,

        /// <summary>
        /// VA bad quality: too noisy
        /// </summary>
        [XmlEnumAttribute("BadQualityNoisy")]
        [FriendlyName("Video too noisy")]
        AlarmVaBadQualityNoisy = AlarmVaBit + 0x23,

        /// <summary>
        /// VA bad quality: shaking
        /// </summary>
        [XmlEnumAttribute("BadQualityShaking")]
        [FriendlyName("Video too shaky")]
        AlarmVaBadQualityShaking = AlarmVaBit + 0x24,

        /// <summary>
        /// View is blocked (no analytics applied)
        /// </summary>
        [XmlEnumAttribute("CameraBlocked")]
        [FriendlyName("Camera blocked")]
        AlarmVaCameraBlocked = AlarmVaBit + 0x30,

        /// <summary>
        /// VA no video (no analytics applied)
        /// </summary>
        [XmlEnumAttribute("NoVideo")]
        [FriendlyName("No video")]
        AlarmVaNoVideo = AlarmVaBit + 0x40,

        /// <summary>
        /// VA person alarm:
        /// person intrusion (person appeared on the person detection zone)
        /// </summary>
        [XmlEnumAttribute("PersonIntrusion")]
        [FriendlyName("Person moving in an area")]
        AlarmVaPersonIntrusion = AlarmVaBit + 0x100,

        /// <summary>
        /// VA person alarm:
        /// crowd event (a crowd formed on the person detection zone)
        /// </summary>
        [XmlEnumAttribute("PersonCrowd")]
        [FriendlyName("Crowding")]
        AlarmVaPersonCrowd = AlarmVaBit + 0x101,

        /// <summary>
        /// VA person alarm:
        /// gang event (a gang entered/formed on the person capturing device)
        /// </summary>
        [XmlEnumAttribute("PersonGang")]
        [FriendlyName("Gang")]
        AlarmVaPersonGang = AlarmVaBit + 0x102,

        /// <summary>
        /// VA person alarm:
        /// person crossing the line (a person crossed the boundary defined by a line)
        /// </summary>
        [XmlEnumAttribute("PersonCrossingLine")]
        [FriendlyName("Person Crossing a Line")]
        AlarmVaPersonCrossingLine = AlarmVaBit + 0x103,

        /// <summary>
        /// VA person alarm:
        /// person tailgating (the second person passed through the access control turnstile)
        /// </summary>
       [XmlEnumAttribute("PersonTailgating")]
        [FriendlyName("Person Tailgating")]
        AlarmVaPersonTailgating = AlarmVaBit + 0x104,

        /// <summary>
        /// VA person alarm:
        /// person loitering (a person loitering for defined time)
        /// </summary>
        [XmlEnumAttribute("PersonLoitering")]
        [FriendlyName("Loitering")]
        AlarmVaPersonLoitering = AlarmVaBit + 0x105,

        /// <summary>
        /// VA person alarm:
        /// person groupping event (a group of persons formed on the detection zone)
        /// </summary>
        [XmlEnumAttribute("PersonGroupping")]
        [FriendlyName("Grouping")]
        AlarmVaPersonGroupping = AlarmVaBit + 0x106,

        /// <summary>
        /// VA person alarm:
        /// person moved from standing position to ground position
		/// (person falling event on the person detection zone)
        /// </summary>
        [XmlEnumAttribute("PersonFalling")]
        [FriendlyName("Falling Person")]
        AlarmVaPersonFalling = AlarmVaBit + 0x107,

        /// <summary>
        /// VA person alarm:
        /// persons count exceeded
        /// </summary>
        [XmlEnumAttribute("PersonCountExceeded")]
        [FriendlyName("Person Count Exceeded")]
        AlarmVaPersonCountExceeded = AlarmVaBit + 0x108,

        /// <summary>
        /// VA person alarm:
        /// person group standing - standing persons group reported (e.g. incident area)
        /// </summary>
        [XmlEnumAttribute("PersonGroupStanding")]
        [FriendlyName("Group Standing")]
        AlarmVaPersonGroupStanding = AlarmVaBit + 0x109,


        /// <summary>
        /// VA vehicle alarm:
        /// vehicle forbidden direction
        /// </summary>
        [XmlEnumAttribute("VehicleForbiddenDirection")]
        [FriendlyName("Forbiden Direction")]
        AlarmVaVehicleForbiddenDirection = AlarmVaBit + 0x200,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicle forbidden turn
        /// possible to detect with 2 fixed PTZ
        /// </summary>
        [XmlEnumAttribute("VehicleForbiddenTurn")]
        [FriendlyName("Foirbidden Turn")]
        AlarmVaVehicleForbiddenTurn = AlarmVaBit + 0x201,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicle forbidden U-turn
        /// </summary>
        [XmlEnumAttribute("VehicleForbiddenUturn")]
        [FriendlyName("Foirbidden U-Turn")]
        AlarmVaVehicleForbiddenUturn = AlarmVaBit + 0x202,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicle forbidden parking
        /// </summary>
        [XmlEnumAttribute("VehicleForbiddenParking")]
        [FriendlyName("Forbidden Parking")]
        AlarmVaVehicleForbiddenParking = AlarmVaBit + 0x203,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicle speeding event
        /// </summary>
        [XmlEnumAttribute("VehicleSpeeding")]
        [FriendlyName("Speeding")]
        AlarmVaVehicleSpeeding = AlarmVaBit + 0x220,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicle slowing event
        /// </summary>
        [XmlEnumAttribute("VehicleSlowing")]
        [FriendlyName("Slowing")]
        AlarmVaVehicleSlowing = AlarmVaBit + 0x221,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicle intrusion event
        /// (vehicle appeared on the detection zone)
        /// </summary>
        [XmlEnumAttribute("VehicleIntrusion")]
        [FriendlyName("Vehicle moving in an area")]
        AlarmVaVehicleIntrusion = AlarmVaBit + 0x222,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicle crossing the line (a vehicle crossed the boundary defined by a line)
        /// </summary>
        [XmlEnumAttribute("VehicleCrossingLine")]
        [FriendlyName("Vehicle Crossing a Line")]
        AlarmVaVehicleCrossingLine = AlarmVaBit + 0x223,

        /// <summary>
        /// VA vehicle alarm:
        /// stopped vehicle event
        /// </summary>
        [XmlEnumAttribute("VehicleStopped")]
        [FriendlyName("Stopped Vehicle")]
        AlarmVaVehicleStopped = AlarmVaBit + 0x224,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicle tailgating (the second vehicle passed through the access control turnstile)
        /// </summary>
        [XmlEnumAttribute("VehicleTailgating")]
        [FriendlyName("Vehicle Tailgating")]
        AlarmVaVehicleTailgating = AlarmVaBit + 0x225,

        /// <summary>
        /// VA vehicle alarm:
        /// vehicles count exceeded
        /// </summary>
        [XmlEnumAttribute("VehicleCountExceeded")]
        [FriendlyName("Vehicle Count Exceeded")]
        AlarmVaVehicleCountExceeded = AlarmVaBit + 0x226,


        /// <summary>
        /// VA vessel alarm
        /// (vessel appeared on the detection zone)
        /// </summary>
        [XmlEnumAttribute("Vessel")]
        [FriendlyName("Vessel")]
        AlarmVaVessel = AlarmVaBit + 0x300,


        /// <summary>
        /// VA object alarm:
        /// object abandoned event
        /// </summary>
        [XmlEnumAttribute("ObjectAbandoned")]
        [FriendlyName("Abandoned Object")]
        AlarmVaObjectAbandoned = AlarmVaBit + 0x400,

        /// <summary>
        /// VA object alarm:
        /// object missing event
        /// </summary>
        [XmlEnumAttribute("ObjectMissing")]
        [FriendlyName("Missing Object")]
        AlarmVaObjectMissing = AlarmVaBit + 0x401,

        /// <summary>
        /// VA object alarm:
        /// interval assets protection event
        /// </summary>
        [XmlEnumAttribute("ObjectAssetsProtection")]
        [FriendlyName("Assets Protection")]
        AlarmVaObjectAssetsProtection = AlarmVaBit + 0x402,

        /// <summary>
        /// VA object alarm:
        /// track obstacle on the ground (snowball, stone, etc.) event
        /// </summary>
        [XmlEnumAttribute("ObjectObstacleDetected")]
        [FriendlyName("Obstacle Detected")]
        AlarmVaObjectObstacleDetected = AlarmVaBit + 0x403,
    };
}
