/*
 * Carries the integration config id for gateway setup, plus an optional client-generated
 * idempotency key.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.LocksetService;
public sealed class ConfigureGatewayRequest
{
    [Required]
    public int IntegrationConfigId { get; set; }

    /// <summary>
    /// A client-generated Idempotency key
    /// </summary>
    public string? IdempotencyKey { get; set; }
}
