/*
 * Defines enums shared by report requests: the alert states that the query binder parses by name
 * for Status, and the comparison kinds for custom fields.
 */
using System.ComponentModel;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Values follow declaration order from zero (All 0 to Complete 3), and numeric query text
    /// binds to them. Inserting a member shifts the numbers of the members after it.
    /// </summary>
    public enum AlertStatus
    {
        [Description("All notifications that matched a Alert Rule")]
        All,
        [Description("Alerts that require acknowledgement and haven't expired")]
        Active,
        [Description("Alerts that have expired without being fully acknowledged")]
        Expired,
        [Description("Alerts that have been fully acknowledged")]
        Complete
    }
    /// <summary>
    /// Numbered by position like AlertStatus, so add new operators at the end to keep existing
    /// numbers.
    /// </summary>
    public enum CustomFieldOperator
    {
        StartsWith,
        EndsWith,
        Contains,
        Equals,
        EqualsDate,
        EqualsTime,
        StartsOn,
        StartsOnTime,
        EndsOn,
        EndsOnTime,
        Between,
        BetweenTime,
    }


}
