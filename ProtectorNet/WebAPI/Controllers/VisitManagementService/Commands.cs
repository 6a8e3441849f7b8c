/*
 * Declares request shapes as plain properties with public setters and no logic, filled from
 * incoming request data and read by the visit service's controller actions. Nothing here validates
 * values or links one shape to another.
 */
using System;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.VisitManagementService;

/// <summary>
/// Records compare by value across all properties, so two check-in requests with the same key and
/// body are equal; the classes below compare by reference.
/// </summary>
public record CheckInRequest
{
    public string CheckInKey { get; set; }
    public string Body { get; set; }
}

public record CheckOutRequest
{
    public string CheckOutKey { get; set; }
}

public record ForceCheckOout
{
    public int VisitId { get; set; }
    public int UserId { get; set; }
}
public record Coming
{
    public string Key { get; set; }
    public string Status { get; set; }
}
/// <summary>
/// Takes all paging members from GenericPagedRequest&lt;T&gt; and adds only the search term.
/// </summary>
public class VisitRequest<T> : GenericPagedRequest<T>
{
    public string SelectedSearchTerm { get; set; }
}

public record EmailToAdmin()
{
    public string Key { get; set; }
    public int VisitId { get; set; }
    public int AttendeeId { get; set; }
    public string Subject { get; set; }
    public string Message { get; set; }
}

public record UpdateScheduleRequest()
{
    public int RoomId { get; set; }
    public int VisitId { get; set; }
    /// <summary>
    /// Nothing in this type combines these dates with the separate TimeZone string.
    /// </summary>
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string TimeZone { get; set; }
}
public class VisitUpdateRequest
{
    public string Name { get; set; }
    public string Description { get; set; }
    public DateTime StartTime { get; set; }
    public int Duration { get; set; }
    public int Duration2 { get; set; }
    public int ClientTimeZone { get; set; }
    public string TimeZone { get; set; }
    public int RoomId { get; set; }
    public int VisitId { get; set; }
    public int PartitionId { get; set; }
}

public class VisitPartialUpdate
{
    [ModelBinder.SupportsModelBinding]
    public string Name { get; set; }
    /// <summary>
    /// Status is nullable, so when left unset it stays null rather than taking the enum's zero
    /// value.
    /// </summary>
    [ModelBinder.SupportsModelBinding]
    public VisitStatus? Status { get; set; }
}
