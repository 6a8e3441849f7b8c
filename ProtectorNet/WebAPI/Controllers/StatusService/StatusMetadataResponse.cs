using ProtectorNet.StatusManager.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

/// <summary>
/// Describes one status variable: its type, whether it persists, its flag lists and its enum
/// values.
/// </summary>
public class StatusMetadataResponse
{
    /// <summary>
    /// Unique Id denoting the entity
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Name of the status processor associated with this entity
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The tree category
    /// </summary>
    public StatusEntityCategory Category { get; set; }

    /// <summary>
    /// Denote the type of variable for a status. .Net types are supported.
    /// </summary>
    public string VariableType { get; set; }

    /// <summary>
    /// Indicate the information for the status must be persisted to DB.
    /// </summary>
    public bool Persist { get; set; }

    /// <summary>
    /// Supported variable types added to an element. The multi statuses will send the wrapped value, example: [{type: "int", value: 1} ].<br/>
    /// Entity managers will try to parse the type and convert it to proper class.<br/>
    /// fe: StatusManager::Encoder::OnMarshal, StatusManager::Encoder::OnUnmarshal
    /// </summary>
    public List<string> SupportedTypes { get; set; }

    /// <summary>
    /// Warning flags and reset flags.
    /// Reporting software must report this alarm. This alarm should set the overall health to warning.
    /// </summary>
    public List<string> Warning { get; set; }

    /// <summary>
    /// The criticals
    /// </summary>
    public List<string> Criticals { get; set; }

    /// <summary>
    /// Enum values as a dictionary mapping string enum key to numeric enum value.
    /// </summary>
    public Dictionary<string, string> Values { get; set; }
}
