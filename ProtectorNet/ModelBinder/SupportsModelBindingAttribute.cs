/*
 * Marks the properties that Bind is allowed to set from incoming changes.
 */
namespace ProtectorNet.ModelBinder;

public class SupportsModelBindingAttribute : Attribute
{
}
