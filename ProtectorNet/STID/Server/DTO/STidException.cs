/*
 * Thrown by ApiCall for a failing status, carrying the tenant and the vendor error code.
 */
using System;

namespace ProtectorNet.STID.Server.DTO; 

public class STidException : Exception {
    public Guid TenantId {get;set;}
    public StidErrorCode ErrorCode { get; set; }

    public STidException(string request, Guid tenantId, StidErrorCode errCode) : base($"Failed to execute {request}: {errCode}") {
        TenantId = tenantId;
        ErrorCode = errCode;
    }
}
