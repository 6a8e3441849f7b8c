/*
 * Answer of a change that is also sent to a recording server as configuration: the record's id and
 * the id of the configuration push (null when no server session took it).
 */
using System;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class CameraConfigResponse : GenericAddResponse
    {
        public Guid? ConfigId { get; set; }
    }
}
