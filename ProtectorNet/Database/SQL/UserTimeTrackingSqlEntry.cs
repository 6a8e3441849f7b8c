/*
 * Time tracking row for one user, with optional site code and card number, optional in and out
 * times, hours as a double, three role flags and custom fields.
 */
namespace ProtectorNet.Database.SQL;

public class UserTimeTrackingSqlEntry
{
    public int? SiteCode { get; set; }
    public int? CardNumber { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public int UserId { get; set; }
    public DateTime? InTime { get; set; }
    public DateTime? OutTime { get; set; }
    public double Hours { get; set; }
    public bool IsMaster { get; set; }
    public bool IsSupervisor { get; set; }
    public bool IsSecurity { get; set; }
    public IEnumerable<CustomFieldView> CustomFields { get; set; }
}
