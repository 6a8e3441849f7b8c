/*
 * Reply to a start request, with the response status, a status mode string and the Guid naming the
 * session.
 */
using System;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class StartRealtimeStatusResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Status Mode")]
        public string StatusMode { get; set; }

        public Guid Id { get; set; }
    }
}
