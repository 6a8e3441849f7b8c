/*
 * The default sort of a paged list when its request names none: the property of T by name, ascending.
 */
namespace ProtectorNet.WebAPI.Common.DTOs
{
    public static class DefaultOrdering<T>
    {
        public static OrderByDefinition Property(string propertyName) => new OrderByDefinition(OrderByDirection.Asc, propertyName);
    }
}
