/*
 * Update request for a notification style, inheriting every member of GenericGUIDUpdateRequest
 * unchanged.
 */
namespace ProtectorNet.WebServices.NotificationService
{
    public class UpdateNotificationStyle : WebAPI.Common.DTOs.GenericGUIDUpdateRequest
    {
    }
}
