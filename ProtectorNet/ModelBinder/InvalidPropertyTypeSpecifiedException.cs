namespace ProtectorNet.ModelBinder;

/// <summary>
/// Bind throws this when a bindable property has a type it cannot convert values to.
/// </summary>
public class InvalidPropertyTypeSpecifiedException : Exception
{
    public InvalidPropertyTypeSpecifiedException(string propertyName, Type propertyType)
        : base($"Property '{propertyName}' has type '{propertyType.Name}', which binding does not support.")
    {
        PropertyName = propertyName;
        PropertyType = propertyType;
    }

    public string PropertyName { get; }

    public Type PropertyType { get; }
}
