/*
 * These members of MessageGenerator build cache keys from a type's short name and an id, remove
 * cached entries for a tenant, define a flat notification record, and turn raw codes into display
 * text. Only ClearCacheEntry touches instance state, through _cacheManager. The other helpers are
 * static and independent.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CacheTools;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.Notifications;

public partial class MessageGenerator
{
    /// <summary>
    /// The key keeps only the text after the last dot of the type's full name, so for a type named
    /// A.B.Door and id 7 the key is "Door:7".
    /// </summary>
    private string GetCacheName<T>(int id) => $"{typeof(T).ToString().Split('.').Last()}:{id}";

    /// <summary>
    /// The tenant and the name go unchanged to the cache manager, so the name must match the key
    /// the entry was stored under.
    /// </summary>
    public void ClearCacheEntry(Guid tenantId, string name) => _cacheManager.Remove(tenantId, name);

    public class OldNotification : INotification
    {
        public NotificationLevel Level { get; set; }
        public int CustomerId { get; set; }
        public string SiteName { get; set; }
        public int SiteId { get; set; }
        public string SourceName { get; set; }
        public int? SourceId { get; set; }
        public string SourceType { get; set; }
        public int? Actor1Id { get; set; }
        public string Actor1Type { get; set; }
        public int? Actor2Id { get; set; }
        public string Actor2Type { get; set; }
        public int? Actor3Id { get; set; }
        public string Actor3Type { get; set; }
        public int? Actor4Id { get; set; }
        public string Actor4Type { get; set; }
        public int? Actor5Id { get; set; }
        public string Actor5Type { get; set; }
        /// <summary>
        /// Title has no setter of its own and returns Message, so assigning Message changes both.
        /// </summary>
        public string Title => Message;
        public string Message { get; set; }
        public string PanelEvent { get; set; }
        public string PanelEventType { get; set; }
        /// <summary>
        /// The event time is kept both as a local offset value and as UTC, and the store time in
        /// local and UTC forms; no code here keeps these in step.
        /// </summary>
        public DateTimeOffset LocalTime { get; set; }
        public DateTime StoreTimeLocal { get; set; }
        public DateTime StoreTimeUTC { get; set; }
        public DateTime UtcTime { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }
        public string Data4 { get; set; }
        public string Data5 { get; set; }
        public string? CustomImage { get; set; }
        public string? CameraAssociationDevice { get; set; }
        public string? CameraAssociationTime { get; set; }
    }
    
    /// <summary>
    /// A case matches only when val is a string equal to the code, with the same case; any other
    /// value, including a non-string, throws NotImplementedException.
    /// </summary>
    internal static string LocalizeProgrammingValue(object val) => val switch
    {
        "ENDED" => ProtectorNet.Lang.Enums.ProgrammingState_End,
        "STARTED" => ProtectorNet.Lang.Enums.ProgrammingState_Begin,
        "ACCESSCODE" => ProtectorNet.Lang.Enums.ProgrammingMode_AccessCodeProgramming,
        "BYPASS" => ProtectorNet.Lang.Enums.ProgrammingMode_BypassProgramming,
        "INSTALLER" => ProtectorNet.Lang.Enums.ProgrammingMode_InstallerProgramming,
        "DEVICE_OR_MODULE" => ProtectorNet.Lang.Enums.ProgrammingMode_Device_Or_ModuleEnrollment,
        "USERFUNCTION" => ProtectorNet.Lang.Enums.ProgrammingMode_UserFunctionProgramming,
        "REMOTE_INTERACTIVE" => ProtectorNet.Lang.Enums.ProgrammingSource_Remote_Interactive,
        "REMOTE_DLS" => ProtectorNet.Lang.Enums.ProgrammingSource_Remote_DLS,
        "REMOTE_CONNECT24" => ProtectorNet.Lang.Enums.ProgrammingSource_Remote_Connect24,
        "LOCAL_SITE" => ProtectorNet.Lang.Enums.ProgrammingSource_Local_Site,
        _ => throw new NotImplementedException($"{val.GetType().Name} {val} is not implemented")
    };
    
    internal static string ToCompactTitleCase(string value)
    {
        // A fixed en-US culture with user overrides off keeps the title casing the same on every
        // machine.
        var txtInfo = new CultureInfo("en-US", false).TextInfo;

        //"(?<=[A-Za-z])(?=[A-Z][a-z])|(?<=[a-z0-9])(?=[0-9]?[A-Z])" - This regex that finds the next Upper-case letter with a lower-case letter behind it.
        var strippedCamelCase = Regex.Replace(value, "(?<=[A-Za-z])(?=[A-Z][a-z])|(?<=[a-z0-9])(?=[0-9]?[A-Z])", " ").ToLower();
        // "Zone2Open" becomes "zone 2 open" after the regex and lowering, then "Zone 2 Open", then
        // "Zone2Open". Lowering first matters because ToTitleCase leaves all-uppercase words as
        // they are, so "ACCESSCODE" becomes "Accesscode".
        var result = txtInfo.ToTitleCase(strippedCamelCase);
        // Every space is removed here, including spaces that were already in the input.
        return Regex.Replace(result, " ", string.Empty);
    }
    
    /// <summary>
    /// This runs the same steps as ToCompactTitleCase, so both return the same result for any
    /// input, and a change to one must be copied to the other.
    /// </summary>
    internal static string ToCompactTitleCaseKey(string value)
    {
        var txtInfo = new CultureInfo("en-US", false).TextInfo;
    
        //"(?<=[A-Za-z])(?=[A-Z][a-z])|(?<=[a-z0-9])(?=[0-9]?[A-Z])" - This regex that finds the next Upper-case letter with a lower-case letter behind it.
        var strippedCamelCase = Regex.Replace(value, "(?<=[A-Za-z])(?=[A-Z][a-z])|(?<=[a-z0-9])(?=[0-9]?[A-Z])", " ").ToLower();
        var result = txtInfo.ToTitleCase(strippedCamelCase);
        return Regex.Replace(result, " ", string.Empty);
    }
}
