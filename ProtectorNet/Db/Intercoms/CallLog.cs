/*
 * Entity for one intercom call: its state, extension, timing, source and optional destination, the
 * apartment involved if any, the recording server it belongs to and its notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db.Intercoms;

public class CallLog
{
    public Guid Id { get; set; }
    public CallState State { get; set; }
    public string Extension { get; set; }

    public DateTime CallTime { get; set; }
    public DateTime? AnswerTime { get; set; }
    public int? Duration { get; set; }
    
    public CallSourceType SourceType { get; set; }
    public int SourceId { get; set; }

    public CallDestinationType? DestinationType { get; set; }
    public string? DestinationId { get; set; }
    
    /// <summary>
    /// Nullable, so a call need not involve an apartment; the attribute ties this key to the
    /// Apartment navigation.
    /// </summary>
    [ForeignKey("Apartment")]
    public int? ApartmentId { get; set; }
    public Apartment? Apartment { get; set; }

    /// <summary>
    /// Non-nullable key, so every call log must reference a recording server.
    /// </summary>
    [ForeignKey("RecordingServer")]
    public int RecordingServerId { get; set; }
    public RecordingServer RecordingServer { get; set; }

    public List<CallNotification> Notifications { get; set; }
}
