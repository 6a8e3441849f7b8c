/*
 * Describes who may acknowledge an alert: an administrator, an administrator group, or a
 * permission. The first two each have a name and an optional id.
 */
using System.ComponentModel;
namespace ProtectorNet.WebServices.ReportsService;

public class AlertHistoryRequirement
{
    [Description("Optional unique ID of administrator required to acknowledge")]
    public int? AdministratorId { get; set; }

    [Description("Name of administrator required to acknowledge")]
    public string Administrator { get; set; }

    [Description("Optional unique ID of group required to acknowledge")]
    public int? AdministratorGroupId { get; set; }

    [Description("Name of administrator group required to acknowledge")]
    public string AdministratorGroup { get; set; }

    /// <summary>
    /// Only a name is held for the permission; there is no matching id field.
    /// </summary>
    [Description("Permission required to acknowledge")]
    public string AdministratorPermission { get; set; }
}
