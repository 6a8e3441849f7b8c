/*
 * Declares the message generator contract. Generate turns one activity record into localized text,
 * and ParseChanges turns a JSON change list into translated entries. Both use the given time zone
 * id to display date values. By default, Generate includes the changes and keeps the full wording.
 */
using ProtectorNet.Db;

namespace ProtectorNet.AdminActivity
{
    /// <summary>
    /// Implemented by AdminActivityMessageGenerator and registered as a transient service by
    /// AddAdminLogFactories.
    /// </summary>
    public interface IAdminActivityMessageGenerator
    {
        /// <summary>
        /// Generate human readable message from an administrative activity log and its related information
        /// </summary>
        /// <param name="activityLog"></param>
        /// <param name="timeZone">Timezone to be used to display dates with time, in text format</param>
        /// <param name="includeChanges">Include changes associated to the message</param>
        /// <param name="minifyRelated">Use a shorter wording for the message</param>
        /// <returns></returns>
        string Generate(AdministrativeActivity activityLog, string timeZone, bool includeChanges = true, bool minifyRelated = false);

        /// <summary>
        /// Parse changes from string to properly localized changes. Translates property names, enum values, boolean values and local datetimes values
        /// </summary>
        /// <param name="changes">List of changes in JSON serialized format</param>
        /// <param name="timeZone">Timezone to show date time values</param>
        List<AdminActivityChange> ParseChanges(string changes, string timeZone);
    }
}
