/*
 * Declares an empty base class with only a parameterless constructor.
 */
namespace ProtectorNet.Notifications
{
    public class NotificationFactoryBase
    {
        public NotificationFactoryBase()
        {

        }
    }
}
