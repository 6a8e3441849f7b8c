using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Response DTO that is returned by the <see cref="ps.GetTime"/> api method.
    /// </summary>
    public class GetTimeResponse {
        /// <summary>
        /// Stands alone like ResetAllAPBResponse rather than deriving from
        /// PanelByMacAddressResponse. It carries only the panel's MAC address, and no time value
        /// appears in this response.
        /// </summary>
        public GetTimeResponse(string macAddress)
        {
            MacAddress = macAddress;
        }

        /// <summary>
        /// Leaves MacAddress and ResponseStatus null until set.
        /// </summary>
        public GetTimeResponse() {
        }

        /// <summary>
        /// gets or sets the response status of this method.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// gets the mac address of this response.
        /// </summary>
        [Description("MacAddress of affected panel")]
        public string MacAddress { get; set; }
    }
}
