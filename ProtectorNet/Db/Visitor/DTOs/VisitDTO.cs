/*
 * Flat transfer shape for a visit: its schedule as date, start and end times, a start timestamp,
 * Duration and Duration2 values and a time zone. It also carries status, credential type,
 * recurrence, creator, partition, an optional room, attendees, hosts, access privilege groups and
 * booked slots.
 */
using ProtectorNet.CommonActors;

using System;

using System.Collections.Generic;

using System.Text.Json.Serialization;

namespace ProtectorNet.Db.Visitor.DTOs;

public class VisitDTO
{
    public int Id { get; set; }
    public String Name { get; set; }
    public string? Description { get; set; }
    public DateOnly Date { get; set; }
    public TimeOnly StartTime { get; set; }
    public TimeOnly EndTime { get; set; }
    public DateTime StartDateTime { get; set; }
    public double Duration { get; set; }
    public double Duration2 { get; set; }
    public String TimeZone { get; set; }
    public DayOfWeek DayOfWeek { get; set; }
    public VisitStatus Status { get; set; }
    public CredentialType CredentialType { get; set; }
    public Recurrence Recurring { get; set; }
    public int CreatorId { get; set; }
    public String CreatorName { get; set; }
    public String CreatorFirstName { get; set; }

    public int PartitionId { get; set; }

    public int? RoomId { get; set; }
    public String? RoomName { get; set; }
    public IEnumerable<VisitAttendeeDTO>? Attendees { get; set; }

    public IEnumerable<VisitHostDTO>? Hosts { get; set; }

    /// <summary>
    /// APGs carries AccessPrivilegeGroup entities as they are, not a DTO form.
    /// </summary>
    public IEnumerable<AccessPrivilegeGroup>? APGs { get; set; }

    public Slot[]? BookedSlots { get; set; }

    public bool IsRoomSelected { get; set; }
}
