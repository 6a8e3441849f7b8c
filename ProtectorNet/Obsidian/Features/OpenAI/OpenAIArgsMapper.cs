/*
 * Reads the arguments of the assistant's tool calls (a JSON object as text) into the argument types
 * below, one per tool, with the members its handler reads; names match without regard to case, an
 * unknown field is ignored and a missing one stays null. Names that the handlers resolve (users,
 * doors, partitions, schedules, groups) are plain text; enumerations travel as their names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Obsidian.Features.OpenAI;

public class OpenAIArgsMapper : IOpenAIArgsMapper
{
    public T? DeSerializeOpenAIArguments<T>(string args) => string.IsNullOrWhiteSpace(args) ? default : JsonConvert.DeserializeObject<T>(args);

    public class ListArgs
    {
        public int? Page { get; set; }
        public string? Filter { get; set; }
    }

    public class GetByIdOrNameArgs
    {
        public int? Id { get; set; }
        public string? Name { get; set; }
    }

    public class IntIdArg
    {
        public int Id { get; set; }
    }

    public class SystemOverviewArgs
    {
        public string? Mode { get; set; }
    }

    public class CustomFieldArg
    {
        public string Name { get; set; } = default!;
        public string Value { get; set; } = default!;
    }

    public class AddUserArgs
    {
        public string FirstName { get; set; } = default!;
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string[] Partitions { get; set; } = default!;
        public string[]? AccessGroups { get; set; }
        public bool IsMaster { get; set; }
        public bool IsSupervisor { get; set; }
        public List<CustomFieldArg>? CustomFields { get; set; }
    }

    public class AddCredentialsArgs
    {
        public string UserName { get; set; } = default!;
        public string CredentialType { get; set; } = default!;
        public string? PIN { get; set; }
        public string? SiteCode { get; set; }
        public string? CardNumber { get; set; }
    }

    public class AddUserAndCredentialsArgs : AddUserArgs
    {
        public string CredentialType { get; set; } = default!;
        public string? PIN { get; set; }
        public string? SiteCode { get; set; }
        public string? CardNumber { get; set; }
    }

    public class AddMobileCredsArgs
    {
        public string Name { get; set; } = default!;
        public string? Email { get; set; }
        public bool AllowVisitorPass { get; set; }
        public float VisitorPassMaxDuration { get; set; }
    }

    public class UpdateUserArgs
    {
        public int? Id { get; set; }
        public string? Name { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public bool? IsMaster { get; set; }
        public bool? IsSupervisor { get; set; }
        public string? StartedOn { get; set; }
        public string? ExpiresOn { get; set; }
    }

    public class UpdateUserApgsArgs
    {
        public int? UserId { get; set; }
        public string? UserName { get; set; }
        public string[]? AddAccessGroups { get; set; }
        public string[]? RemoveAccessGroups { get; set; }
    }

    /// <summary>A report of user, door or camera activity between two times (text the handler parses), of these events.</summary>
    public class AddUserReportArgs
    {
        public string StartTime { get; set; } = default!;
        public string StopTime { get; set; } = default!;
        public string[]? Usernames { get; set; }
        public string[]? NotificationTypes { get; set; }
    }

    public class AddDoorReportArgs
    {
        public string StartTime { get; set; } = default!;
        public string StopTime { get; set; } = default!;
        public string[]? DoorNames { get; set; }
        public string[]? NotificationTypes { get; set; }
    }

    public class AddCameraReportArgs
    {
        public string StartTime { get; set; } = default!;
        public string StopTime { get; set; } = default!;
        public string[]? CameraNames { get; set; }
        public string[]? NotificationTypes { get; set; }
    }

    public class RunReportArgs
    {
        public string ReportType { get; set; } = default!;
        public string? StartTime { get; set; }
        public string? StopTime { get; set; }
    }

    public class AddReportScheduleArgs
    {
        public string Name { get; set; } = default!;
        public string? ReportType { get; set; }
        public string? Frequency { get; set; }
        public string? ReportLength { get; set; }
        public string? AttachmentType { get; set; }
    }

    public class UpdateReportScheduleArgs
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Frequency { get; set; }
        public string? ReportLength { get; set; }
        public bool? Disable { get; set; }
    }

    /// <summary>A one-time run: each item gives a door (part of its name) and the mode it runs in, for each pair of dates.</summary>
    public class AddDoorOTRArgs
    {
        public string? Name { get; set; }
        public List<DoorOTRItem>? Items { get; set; }
        public List<DateRangeArg> Dates { get; set; } = default!;
    }

    public class DoorOTRItem
    {
        public string Door { get; set; } = default!;
        public DoorTimeZoneMode TimeZoneId { get; set; }
    }

    public class DateRangeArg
    {
        public string StartTime { get; set; } = default!;
        public string EndTime { get; set; } = default!;
    }

    public class AddScheduleArgs
    {
        public string Name { get; set; } = default!;
        public string? Description { get; set; }
        public string[]? Partitions { get; set; }
        public List<ScheduleTimeSpanArg>? TimeSpans { get; set; }
    }

    /// <summary>One span of a door schedule: a day, its first and last minute from midnight and the door's mode.</summary>
    public class ScheduleTimeSpanArg
    {
        public int DayOfWeek { get; set; }
        public int StartMinute { get; set; }
        public int StopMinute { get; set; }
        public string Mode { get; set; } = default!;
    }

    public class UpdateScheduleArgs
    {
        public int? Id { get; set; }
        public string? Name { get; set; }
        public string? NewName { get; set; }
        public string? Description { get; set; }
    }

    public class AddHolidayArgs
    {
        public string Name { get; set; } = default!;
        public string? Description { get; set; }
        public string? InitialDate { get; set; }
        public bool WillReoccur { get; set; }
    }

    public class UpdateHolidayArgs
    {
        public int? Id { get; set; }
        public string? Name { get; set; }
        public string? NewName { get; set; }
        public string? Description { get; set; }
        public string? InitialDate { get; set; }
        public bool? WillReoccur { get; set; }
    }

    /// <summary>A holiday (by id or name) given to a door, floor or user holiday group with one of that kind's schedules.</summary>
    public class AssignHolidayArgs
    {
        public int? HolidayId { get; set; }
        public string? HolidayName { get; set; }
        public string? GroupType { get; set; }
        public string? GroupName { get; set; }
        public string? Schedule { get; set; }
    }

    public class AddApgArgs
    {
        public string Name { get; set; } = default!;
        public string? Description { get; set; }
        public string Partition { get; set; } = default!;
        public string[]? Users { get; set; }
    }

    public class UpdateApgArgs
    {
        public int? Id { get; set; }
        public string? Name { get; set; }
        public string? NewName { get; set; }
        public string? Description { get; set; }
    }

    public class UpdateApgDevicesArgs
    {
        public int? ApgId { get; set; }
        public string? ApgName { get; set; }
        public List<ReaderScheduleArg>? AddReaders { get; set; }
        public string[]? RemoveReaders { get; set; }
        public List<FloorScheduleArg>? AddFloors { get; set; }
        public string[]? RemoveFloors { get; set; }
    }

    public class ReaderScheduleArg
    {
        public string Reader { get; set; } = default!;
        public string Schedule { get; set; } = default!;
    }

    public class FloorScheduleArg
    {
        public string Floor { get; set; } = default!;
        public string Schedule { get; set; } = default!;
    }

    /// <summary>A door or elevator (by id or name) renamed or re-described.</summary>
    public class UpdateNamedEntityArgs
    {
        public int? Id { get; set; }
        public string? Name { get; set; }
        public string? NewName { get; set; }
        public string? Description { get; set; }
    }

    public class UpdateFloorArgs : UpdateNamedEntityArgs
    {
        public int? FloorNumber { get; set; }
    }

    /// <summary>Doors or floors by id or name, for a pulse or a resume.</summary>
    public class DeviceCommandArgs
    {
        public int[]? DoorIds { get; set; }
        public string[]? DoorNames { get; set; }
        public int[]? FloorIds { get; set; }
        public string[]? FloorNames { get; set; }
    }

    /// <summary>An override: the mode, and how long (timed with its minutes, until the next schedule, or until resumed).</summary>
    public class OverrideCommandArgs : DeviceCommandArgs
    {
        public string? Mode { get; set; }
        public string? Duration { get; set; }
        public int? Minutes { get; set; }
    }

    public class AddNotificationRuleArgs
    {
        public string? Partition { get; set; }
        public string? DestinationSink { get; set; }
        public string? NotificationTypes { get; set; }
        public bool? Accept { get; set; }
    }

    public class UpdateNotificationRuleArgs
    {
        public int Id { get; set; }
        public string? NotificationTypes { get; set; }
        public bool? Accept { get; set; }
    }

    public class AddLiveCameraRuleArgs
    {
        public string? Partition { get; set; }
        public string? NotificationTypes { get; set; }
        public string? Type { get; set; }
    }

    public class UpdateLiveCameraRuleArgs
    {
        public string Id { get; set; } = default!;
        public string? NotificationTypes { get; set; }
        public string? Type { get; set; }
    }

    /// <summary>The kinds of names list_reference_data answers (all when none is given).</summary>
    public class ReferenceDataArgs
    {
        public string[]? Categories { get; set; }
    }
}
