/*
 * Request for updating a notification style; it adds no members to GenericGUIDUpdateRequest.
 */
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    public class UpdateNotificationStyle : GenericGUIDUpdateRequest
    {
    }
}
