namespace ProtectorNet.Database.SQL;

/// <summary>
/// Id and name of one conflicting item.
/// </summary>
public class APGConflict
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
