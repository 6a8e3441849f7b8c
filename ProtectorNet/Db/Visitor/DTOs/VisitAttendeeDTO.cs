/*
 * Flattens one visit attendee with user details, check-in status, and check-in and check-out times
 * as strings. Attendee is a smaller shape without the visit or the times, and it holds the status
 * as text.
 */
using ProtectorNet.CommonActors;

using System;



using System.Text.Json.Serialization;
namespace ProtectorNet.Db.Visitor.DTOs;

public class VisitAttendeeDTO
{
    public int UserId { get; set; }
    public int VisitId { get; set; }
    public String CheckInTime { get; set; }
    public String CheckOutTime { get; set; }
    public CheckInStatus CheckInStatus { get; set; }
    public String FirstName { get; set; }
    public String LastName { get; set; }
    public String EmailAddress { get; set; }

    public VisitAttendeeDTO() { }
}

public class Attendee
{
    public int UserId { get; set; }
    public String FirstName { get; set; }
    public String LastName { get; set; }
    public String EmailAddress { get; set; }
    public String CheckInStatus { get; set; }
}
