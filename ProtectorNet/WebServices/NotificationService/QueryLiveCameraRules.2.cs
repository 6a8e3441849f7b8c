/*
 * Request type deriving from GenericPagedRequest<LiveCameraRule> that adds an optional partition
 * id and two boolean filter flags.
 */
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Enums;

namespace ProtectorNet.WebServices.NotificationService
{
    public class QueryLiveCameraRules : GenericPagedRequest<LiveCameraRule>
    {
        public int? PartitionId { get; set; }
        public bool GlobalOnly { get; set; }
        public bool AdminOnly { get; set; }
    }
}
