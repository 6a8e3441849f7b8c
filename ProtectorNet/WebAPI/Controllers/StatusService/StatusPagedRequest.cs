using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

/// <summary>
/// The filters are nullable, so a request can leave Online or Health unset, which is not the same
/// as sending false.
/// </summary>
public class StatusPagedRequest<T> : GenericPagedRequest<T>
{
    public StatusEntityCategory? GroupBy { get; set; }
    public bool? Online { get; set; }
    public HealthStatus? Health { get; set; }
    public string Type { get; set; }
}

/// <summary>
/// Filters for inputs. The flags default to false when they are omitted.
/// </summary>
public class InputStatusPagedRequest : StatusPagedRequest<IOStatusRecord>
{
    /// <summary>
    /// Returns only managed input/outputs.
    /// </summary>
    public bool ManagedOnly { get; set; }

    /// <summary>
    /// Returns only aux input outputs or non-alarm related IO's.
    /// </summary>
    public bool AuxOnly { get; set; }
}

/// <summary>
/// Outputs take AuxOnly but have no ManagedOnly, unlike the input request.
/// </summary>
public class OutputStatusPagedRequest : StatusPagedRequest<IOStatusRecord>
{
    /// <summary>
    /// Returns only aux input outputs or non-alarm related IO's.
    /// </summary>
    public bool AuxOnly { get; set; }
}
