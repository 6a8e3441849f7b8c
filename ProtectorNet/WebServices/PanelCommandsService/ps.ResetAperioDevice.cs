using System.ComponentModel.DataAnnotations;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Response DTO that is returned by the <see cref="ps.ResetAperioDevice"/> api method.
    /// </summary>
    public class ResetAperioDeviceResponse {

        /// <summary>
        /// gets or sets the response status of this method.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }
}
