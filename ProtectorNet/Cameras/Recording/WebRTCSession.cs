/*
 * Holds the identifiers that tie one WebRTC session to a tenant, an administrator and a
 * connection.
 */
using System;
using System.Text.Json.Serialization;

#nullable disable

namespace ProtectorNet.Cameras.Recording
{
    public class WebRTCSession
    {
        public Guid Id { get; set; }
        public Guid TenantId { get; set; }
        public int AdministratorId { get; set; }
        public string ConnectionId { get; set; }
    }
}
