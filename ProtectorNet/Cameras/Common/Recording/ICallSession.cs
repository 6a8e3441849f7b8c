/*
 * One intercom call as the web side reads it: who calls, whom it rings, its state and times and the
 * keypad tones so far. CallSession (055) keeps it; linking triggers and the intercom services read it.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Db.Intercoms;

namespace ProtectorNet.Cameras.Common.Recording
{
    public interface ICallSession
    {
        Guid CallId { get; }
        string Extension { get; }
        int? ApartmentId { get; }

        CallSourceType SourceType { get; }
        int SourceId { get; }
        string SourceName { get; }

        CallDestinationType? DestinationType { get; }
        string DestinationId { get; }

        CallState State { get; }
        DateTime CallTime { get; }
        DateTime? AnswerTime { get; }

        List<Recipient> RingingRecipients { get; }
        string DTMFTones { get; }
    }
}
