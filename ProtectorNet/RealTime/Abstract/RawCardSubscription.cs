/*
 * Empty class with no state or behavior of its own.
 */
namespace ProtectorNet.RealTime.Abstract
{
    public class RawCardSubscription
    {
    }
}
