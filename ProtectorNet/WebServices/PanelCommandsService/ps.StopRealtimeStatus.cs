using LinqKit;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Requests;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;
using ProtectorNet.WebAPI.Common.Response;
using ProtectorNet.WebAPI.Common.ServiceInterface;
using ProtectorNet.WebAPI.Common.Validation;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// Response DTO that is returned by the <see cref="ps.StopRealtimeStatus"/> api method.
    /// </summary>
    public class StopRealtimeStatusResponse
    {
        /// <summary>
        /// gets or sets the response status for this method.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

    }
}
