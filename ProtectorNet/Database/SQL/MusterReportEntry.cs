/*
 * Muster report row for one user's last reader activity, with optional area and camera association
 * text. AddCustomFieldValues fills CustomFields from a per-user lookup of description field
 * values.
 */
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL;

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

    /// <summary>
    /// Gives the row this user's values of the listed custom fields; a user with none gets an
    /// empty list.
    /// </summary>
    public void AddCustomFieldValues(IDictionary<int, ICollection<UserDescriptionFieldValue>> values, ICollection<int> customFieldIds)
    {
        // The dictionary is keyed by UserId. Only values whose DescriptionFieldId is in
        // customFieldIds are kept. For example, a user with values for fields 1, 2 and 3 and ids
        // {2} gets one view. The LINQ query is deferred, so it runs each time CustomFields is
        // enumerated.
        CustomFields = values.TryGetValue(UserId, out var userValues)
            ? userValues.Where(a => customFieldIds.Contains(a.DescriptionFieldId)).Select(CustomFieldView.Convert)
            : Enumerable.Empty<CustomFieldView>();
    }
}
