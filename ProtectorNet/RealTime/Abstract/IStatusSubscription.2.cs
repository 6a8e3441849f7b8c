/*
 * A status subscription identified by Guid, covering group ids and carrying an expiry.
 */
namespace ProtectorNet.RealTime.Abstract
{
    public interface IStatusSubscription
    {
        Guid Id { get; }

        DateTime Expiry { get; }
        IEnumerable<string> GroupIds { get; }
        void Extend();
    }
}
