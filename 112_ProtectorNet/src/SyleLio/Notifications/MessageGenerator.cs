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
    private async Task<string> HandleZoneAlarm(Guid tenantId, StoredNotification notification)
    {
        // A missing property list or "Zone" key leaves zone empty, so the cache key ends in "_"
        // and the label ends in "-".
        var zone = (notification.StoredNotificationProperties?.FirstOrDefault(x => x.Key == "Zone")?.Value is { } zoneValue) ? zoneValue : string.Empty;
        // On a cache miss the area part interpolates as empty, so zone "12" gives "-12" instead
        // of, say, "3-12".
        var panelCode = $"{await _cacheManager.Get<string>(tenantId, $"AREA_ZONE_{notification.SiteId}_{zone}")}-{zone}";
    
        // Device information is read as comma-separated "name:value" pairs, and the text after the
        // last colon of the first "Zone-Type" entry is used. If the cache has no entry or there is
        // no such pair, the text falls back to "Zone".
        var zoneType = await _cacheManager.Get<string?>(tenantId, $"Device:{notification.DeviceId}-DeviceInformation") is { } deviceInformation ? deviceInformation.Split(',').FirstOrDefault(x => x.StartsWith("Zone-Type"))?.Split(':').Last() ?? "Zone" : "Zone";
    
        // For example, "3-12 Zone" is lowered to "3-12 zone", title-cased and stripped of spaces,
        // giving "3-12Zone".
        return ToCompactTitleCaseKey($"{panelCode} {zoneType}");
    }

    /// <summary>
    /// For example, a type Site with id 5 gives "Site:5". A nested type name keeps its "+" form,
    /// because only dots are split.
    /// </summary>
    private string GetCacheName<T>(int id) => $"{typeof(T).ToString().Split('.').Last()}:{id}";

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
        /// Title always mirrors Message and has no storage of its own.
        /// </summary>
        public string Title => Message;
        public string Message { get; set; }
        public string PanelEvent { get; set; }
        public string PanelEventType { get; set; }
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
    /// Only the listed strings are mapped; any other value, including a non-string object, throws.
    /// Callers must pass panel values from this set.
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
        // A fixed en-US culture without user overrides keeps casing the same whatever the server
        // culture is.
        var txtInfo = new CultureInfo("en-US", false).TextInfo;

        //"(?<=[A-Za-z])(?=[A-Z][a-z])|(?<=[a-z0-9])(?=[0-9]?[A-Z])" - This regex that finds the next Upper-case letter with a lower-case letter behind it.
        var strippedCamelCase = Regex.Replace(value, "(?<=[A-Za-z])(?=[A-Z][a-z])|(?<=[a-z0-9])(?=[0-9]?[A-Z])", " ").ToLower();
        // ToTitleCase leaves all-uppercase words unchanged, so the text is lowered first. For
        // example, "ZONE" becomes "zone" and then "Zone".
        var result = txtInfo.ToTitleCase(strippedCamelCase);
        // For example, "DoorForcedOpen" is split to "door forced open", title-cased, then rejoined
        // as "DoorForcedOpen".
        return Regex.Replace(result, " ", string.Empty);
    }
    
    /// <summary>
    /// This applies the same split, title-case and join steps as ToCompactTitleCase.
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
