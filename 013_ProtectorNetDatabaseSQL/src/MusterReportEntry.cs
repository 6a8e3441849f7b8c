namespace ProtectorNet.Database.SQL;

/// <summary>
/// One muster row per user, with the area, reader and time of their last activity.
/// </summary>
public class MusterReportEntry
{
    public string? AreaName { get; set; }
    public int? AreaNumber { get; set; }
    public string? CameraAssociationDevice { get; set; }
    public string? CameraAssociationTime { get; set; }
    public string? FirstName { get; set; }
    public DateTime LastActivity { get; set; }
    public string? LastName { get; set; }
    public int ReaderId { get; set; }
    public string? ReaderName { get; set; }
    public int UserId { get; set; }
    public string? CustomFieldValue { get; set; }
    public IEnumerable<CustomFieldView> CustomFields { get; set; }
}
