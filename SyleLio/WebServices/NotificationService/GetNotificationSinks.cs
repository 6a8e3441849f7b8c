/*
 * Request type with no properties, so the call carries no parameters.
 */
namespace ProtectorNet.WebServices.NotificationService
{
    public class GetNotificationSinks
    { }
}
