namespace ProtectorNet.Database.SQL;

/// <summary>
/// Id and name of one conflicting item.
/// </summary>
public class APGConflict
{
    public int Id { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// The conflicting group's dates and holiday group, which the visit manager's merge check reads;
    /// they stay empty where a conflict query selects only the id and name.
    /// </summary>
    public DateTime? StartedOn { get; set; }
    public DateTime? ExpiresOn { get; set; }
    public int? HolidayTimezoneGroupId { get; set; }
}
