using System;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Up to five actors each pair an optional id with a type. Only Title, SourceId, SourceType,
    /// PanelEvent and PanelEventType are read-only here.
    /// </summary>
    public interface INotification
    {
        int CustomerId { get; set; }
        string SiteName { get; set; }
        int SiteId { get; set; }

        string SourceName { get; set; }
        int? SourceId { get; }
        string SourceType { get; }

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

        /// <summary>
        /// Function: alarm->Alarm Name(online, offline, open, close, secure, scheduled...)(Alarm) state->Status Name(online, offline, open, close, secure...)(StateIndication)
        /// This Name will be different depending on where this event is coming from.
        /// для каждой системы свой список :)
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Detail: This will be free form text with the specific event details. In IndigoVision Command Centre messages are of the form:
        /// alarm->Alaranm Name on Sorce Name (alarm) state->Access Denied: RFID presented on device(StateIndication)
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Event: This is an event that comes from the transaction log if a transaction log message is being collected, as opposed to a state.
        /// </summary>
        string PanelEvent { get; }

        /// <summary>
        /// Event Type: If present, this is simply a grouping mechanism for an event.No real information. If this is "Transaction Log" then these events will display in the Transaction Log Report
        /// </summary>
        string PanelEventType { get; }
        /// <summary>
        /// Four timestamps are kept: event time with offset, UTC event time, and store time both
        /// local and UTC, so each must be set separately.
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
