using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

/// <summary>
/// Shared shape for every status record. Subclasses add panel placement and counts; the derived
/// types here each add their own fields.
/// </summary>
public class BaseStatusRecord
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public StatusEntityCategory Category { get; set; }
    public string Type { get; set; }
    /// <summary>
    /// StatusId is a string, kept apart from the numeric Id above.
    /// </summary>
    public string StatusId { get; set; }

    /// <summary>
    /// Indicates whether the IO is online or not.
    /// </summary>
    public bool Online { get; set; }

    /// <summary>
    /// The parent Entity Id. For example, for a multi floor door its associated elevator Id.
    /// </summary>
    public int ParentId { get; set; }

    /// <summary>
    /// Indicates the partition ID. Zero value means no value generated.
    /// </summary>
    public int PartitionId { get; set; }

    /// <summary>
    /// The health status summary
    /// </summary>
    public HealthStatus Health { get; set; }

    /// <summary>
    /// Keep track of the state of the Entity such as supervision, tamper, fault, etc.
    /// </summary>
    public Dictionary<string, string> State { get; set; }
}
