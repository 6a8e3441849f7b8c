/*
 * Empty context type with only a parameterless constructor and no members.
 */
namespace ProtectorNet.Notifications.Abstract
{
    public class NotificationProcessContext
    {
        public NotificationProcessContext()
        {
        }
    }
}
