/*
 * Loads option objects from JSON appsettings files whose paths come from the injected
 * IPathLocator. Each loader returns defaults when its file is missing or does not hold a top-level
 * JSON object. Otherwise it overlays values read at dotted JSON paths. The web server and system
 * manager ports come from the first URL of one Kestrel endpoint, checked in this order: inline
 * cert store, inline cert file, then plain HTTP. The RENBELIX loader instead deserializes the
 * whole file into AppConfig and takes its ServerOptions. The Schlage loader and both Save
 * overloads throw NotSupportedException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Config.Common.Linux;

public class LinuxSettingsManager : ISettingsManager
{
    public LinuxSettingsManager(IPathLocator pathLocator)
    {
        _pathLocator = pathLocator;
    }

    public WebServerOptions LoadWebServer()
    {
        var settings = new WebServerOptions();

        if (!File.Exists(_pathLocator.WebServerAppSettingsPath)) return settings;

        var appSettingsText = File.ReadAllText(_pathLocator.WebServerAppSettingsPath);

        // An empty file or JSON "null" deserializes to null, and an array or scalar to a
        // non-object token; all of these return the defaults. Malformed JSON throws instead.
        if (JsonConvert.DeserializeObject(appSettingsText) is not JObject appSettingsJson) return settings;

        // SelectToken walks the dotted path through nested objects; a missing path gives null,
        // TryParse fails, and the default provider is kept.
        if (Enum.TryParse<DatabaseProviderType>(appSettingsJson.SelectToken(DATABASE_PROVIDER_KEY)?.Value<string>(),
                out var databaseProvider))
            settings.DatabaseProvider = databaseProvider;
        // Set to null when the key is absent.
        settings.ConnectionString = appSettingsJson.SelectToken(CONNECTION_STRING_KEY)?.Value<string>();
        // Only the first endpoint that exists is read. If it lacks a Url, url becomes null and the
        // later endpoints are not tried.
        var url = string.Empty;
        // If HTTPS is enabled from Inline Cert Store:
        if (appSettingsJson.SelectToken(KESTREL_CERTSTORE_URL_KEY) != null)
            url = appSettingsJson.SelectToken(KESTREL_CERTSTORE_URL_KEY)?.SelectToken("Url")?.Value<string>();
        // If HTTPS is enabled from Inline Cert File:
        else if (appSettingsJson.SelectToken(KESTREL_CERTFILE_URL_KEY) != null)
            url = appSettingsJson.SelectToken(KESTREL_CERTFILE_URL_KEY)?.SelectToken("Url")?.Value<string>();
        // If plain HTTP is enabled:
        else if (appSettingsJson.SelectToken(KESTREL_HTTP_URL_KEY) != null)
            url = appSettingsJson.SelectToken(KESTREL_HTTP_URL_KEY)?.SelectToken("Url")?.Value<string>();
        if (!string.IsNullOrEmpty(url))
        {
            var firstUrl = url.Split(';')[0];
            if (int.TryParse(firstUrl[(firstUrl.LastIndexOf(':') + 1)..], out var port)) settings.Port = port;
        }

        // Value<int> converts the token directly, so a value that cannot be converted throws
        // rather than keeping the default.
        if (appSettingsJson.SelectToken(COMM_PORT_KEY) != null)
            settings.CommPort = appSettingsJson.SelectToken(COMM_PORT_KEY)!.Value<int>();
        return settings;
    }
    
    /// <summary>
    /// Follows the same path as LoadWebServer but reads only the port.
    /// </summary>
    public SystemManagerOptions LoadSystemManager()
    {
        var settings = new SystemManagerOptions();

        if (!File.Exists(_pathLocator.SystemManagerAppSettingsPath)) return settings;

        var appSettingsText = File.ReadAllText(_pathLocator.SystemManagerAppSettingsPath);

        if (JsonConvert.DeserializeObject(appSettingsText) is not JObject appSettingsJson) return settings;

        var url = string.Empty;
        // If HTTPS is enabled from Inline Cert Store:
        if (appSettingsJson.SelectToken(KESTREL_CERTSTORE_URL_KEY) != null)
            url = appSettingsJson.SelectToken(KESTREL_CERTSTORE_URL_KEY)?.SelectToken("Url")?.Value<string>();
        // If HTTPS is enabled from Inline Cert File:
        else if (appSettingsJson.SelectToken(KESTREL_CERTFILE_URL_KEY) != null)
            url = appSettingsJson.SelectToken(KESTREL_CERTFILE_URL_KEY)?.SelectToken("Url")?.Value<string>();
        // If plain HTTP is enabled:
        else if (appSettingsJson.SelectToken(KESTREL_HTTP_URL_KEY) != null)
            url = appSettingsJson.SelectToken(KESTREL_HTTP_URL_KEY)?.SelectToken("Url")?.Value<string>();
        if (!string.IsNullOrEmpty(url))
        {
            var firstUrl = url.Split(';')[0];
            if (int.TryParse(firstUrl[(firstUrl.LastIndexOf(':') + 1)..], out var port)) settings.Port = port;
        }
        return settings;
    }

    public SchlageServerOptions LoadSchlageServer()
    {
        throw new NotSupportedException();
    }

    public RENBELIXServerOptions LoadRENBELIXServer()
    {
        var settings = new RENBELIXServerOptions();

        if (!File.Exists(_pathLocator.RENBELIXServerAppSettingsPath)) return settings;

        var appSettingsText = File.ReadAllText(_pathLocator.RENBELIXServerAppSettingsPath);

        // Falls back to the defaults when deserialization yields null or AppConfig has no
        // ServerOptions.
        return JsonConvert.DeserializeObject<AppConfig>(appSettingsText)?.ServerOptions ?? settings;
    }

    public Task Save(WebServerOptions settings)
    {
        throw new NotSupportedException();
    }

    public Task Save(SystemManagerOptions settings)
    {
        throw new NotSupportedException();
    }
    
    
    /// <summary>
    /// Dotted paths passed to SelectToken, one nesting level per segment.
    /// </summary>
    private static readonly string DATABASE_PROVIDER_KEY = "Database.DatabaseProvider";
    private static readonly string CONNECTION_STRING_KEY = "ConnectionStrings.MainDatabaseContext";
    private static readonly string KESTREL_CERTSTORE_URL_KEY = "Kestrel.Endpoints.HttpsInlineCertStore";
    private static readonly string KESTREL_HTTP_URL_KEY = "Kestrel.Endpoints.Http";
    private static readonly string KESTREL_CERTFILE_URL_KEY = "Kestrel.Endpoints.HttpsInlineCertFile";
    private static readonly string COMM_PORT_KEY = "Gen1Controllers.Communication.TCP.ListenPort";

    /// <summary>
    /// Assigned once in the constructor; supplies every file path the loaders read.
    /// </summary>
    private readonly IPathLocator _pathLocator;
}
