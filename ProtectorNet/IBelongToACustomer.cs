/*
 * Read-only link from an entity to its owning Customer and that customer's id.
 */
using ProtectorNet.Db;

namespace ProtectorNet
{
    public interface IBelongToACustomer
    {
        int CustomerId { get; }
        Customer Customer { get; }
    }
}
