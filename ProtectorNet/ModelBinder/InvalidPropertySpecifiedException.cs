namespace ProtectorNet.ModelBinder;

/// <summary>
/// Bind throws this when a change names a property that is missing or not marked for binding.
/// </summary>
public class InvalidPropertySpecifiedException : Exception
{
    public InvalidPropertySpecifiedException(string propertyName)
        : base($"Property '{propertyName}' does not exist or does not support binding.")
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}
