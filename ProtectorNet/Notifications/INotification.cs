/*
 * Defines the shared string keys: metadata keys for acknowledgement, user images, view styles and
 * camera actions, and actor type names for the devices, people and servers a notification can
 * involve. INotification is the common record shape, with customer and site, a source, up to five
 * actor id/type pairs, text, panel event fields, four timestamps and five free data strings.
 * StateEnumerator lists every NotificationMetadata constant by reflection, so each public const
 * string added there joins that list.
 */
using ProtectorNet;
using System;

namespace ProtectorNet.Notifications
{
    public static class NotificationMetadata
    {
        public const string REQUIRES_ACK = "ack";

        public const string HAS_USER_IMAGE = "uimg";

        /// <summary>
        /// Unlike the other keys, this one and CAMERA_TIMELINE end in a hyphen, and
        /// GetMetadataTypes returns them exactly as written.
        /// </summary>
        public const string STYLE = "style-"; // For generic view styles

        // Camera related // 
        public const string LIVE_CAMERA = "camera";

        public const string CAMERA_SNAPSHOT = "snapshot";

        public const string CAMERA_PTZRECALL = "ptz";

        public const string CAMERA_RECORD = "record";

        public const string CAMERA_TIMELINE = "timeline-"; 
    }

    // For notification categories ... // 
    public static class StateActors
    {
        public const string PANEL = "PANEL";

        public const string DOOR = "DOOR";

        public const string AREA = "AREA";

        public const string ELEVATOR = "ELEVATOR";

        public const string FLOOR = "FLOOR";

        public const string CAMERA = "CAMERA";

        public const string INPUT = "INPUT";

        public const string OUTPUT = "OUTPUT";

        /// <summary>
        /// The value is ACTIONPLAN, without the underscore in the constant name, so compare against
        /// the value, not the name.
        /// </summary>
        public const string ACTION_PLAN = "ACTIONPLAN";

        public const string READER = "READER";

        public const string USER = "USER";

        public const string CARD = "CARD";

        public const string ALARM_PANEL = "ALARM_PANEL";

        public const string ALARM_PARTITION = "ALARM_PARTITION";

        public const string ALARM_ZONE = "ALARM_ZONE";

        public const string CAMERA_INTEGRATOR = "CAMERA_INTEGRATOR";

        public const string CAMERA_PROFILE = "CAMERA_PROFILE";

        public const string RECORDING_STORAGE = "RECORDING_STORAGE";
        
        public const string ALARM_SERVER = "ALARM_SERVER";
        
        public const string BIOMETRIC_INTEGRATOR = "BIOMETRIC_INTEGRATOR";
        
        public const string INTERCOM = "INTERCOM";
        
        public const string APARTMENT = "APARTMENT";
        
        public const string ADMINISTRATOR = "ADMINISTRATOR";
    }

    public interface INotification
    {
        int CustomerId { get; set; }
        string SiteName { get; set; }
        int SiteId { get; set; }
        string SourceName { get; set; }
        /// <summary>
        /// The source id and type, Title and the panel event pair are read-only here, so
        /// implementers decide how to produce them.
        /// </summary>
        int? SourceId { get; }
        string SourceType { get; }
        /// <summary>
        /// There are five fixed actor slots, each a nullable id paired with a type string, so an
        /// unused slot can hold a null id.
        /// </summary>
        int? Actor1Id { get; set; }
        string Actor1Type { get; set; }
        int? Actor2Id { get; set; }
        string Actor2Type { get; set; }
        int? Actor3Id { get; set; }
        string Actor3Type { get; set; }
        int? Actor4Id { get; set; }
        string Actor4Type { get; set; }
        int? Actor5Id { get; set; }
        string Actor5Type { get; set; }
        string Title { get; }
        string Message { get; set; }
        string PanelEvent { get; }
        string PanelEventType { get; }
        /// <summary>
        /// Only LocalTime keeps an offset; the store and UTC times are plain DateTime values.
        /// </summary>
        DateTimeOffset LocalTime { get; set; }
        DateTime StoreTimeLocal { get; set; }
        DateTime StoreTimeUTC { get; set; }
        DateTime UtcTime { get; set; }
        string Data1 { get; set; }
        string Data2 { get; set; }
        string Data3 { get; set; }
        string Data4 { get; set; }
        string Data5 { get; set; }
        string CustomImage { get; set; }
        string CameraAssociationDevice { get; set; }
        string CameraAssociationTime { get; set; }
    }
}
