namespace ProtectorNet.ModelBinder;

/// <summary>
/// One change of a PATCH request: the name of the property to set and its new, still unconverted
/// value.
/// </summary>
public class PatchPropertyUpdate
{
    public string Name { get; set; } = null!;

    public object? Value { get; set; }
}
