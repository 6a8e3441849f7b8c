/*
 * Field-only attribute naming a category, which StateEnumerator copies into Category.
 */
namespace ProtectorNet.Notifications;

[AttributeUsage(AttributeTargets.Field)]
public class StateCategoryAttribute : Attribute
{
    public string Category { get; set; }

    public StateCategoryAttribute(string category)
    {
        Category = category;
    }
}
