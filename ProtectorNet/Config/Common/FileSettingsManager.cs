/*
 * Reads and writes the JSON appsettings files of several server processes, getting each file's
 * location from the injected path locator. Each Load method starts from a default options object
 * and, on Windows, fills in the service account from WMI. If the file is missing it returns those
 * defaults; otherwise it pulls database, language, certificate and port values out of the parsed
 * JSON. The two Save methods re-read the current file, patch only the keys they own, and write the
 * whole tree back indented, so keys they do not touch survive.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ProtectorNet.Config.Common
{
    public class FileSettingsManager : ISettingsManager
    {
        /// <summary>
        /// Supplies every file path used here and is the only state the manager holds, so calls do
        /// not depend on each other's order.
        /// </summary>
        private readonly IPathLocator _pathLocator;

        /// <summary>
        /// Dotted keys are Json.NET SelectToken paths, so "Database.DatabaseProvider" addresses the
        /// DatabaseProvider property inside the Database object.
        /// </summary>
        private const string DATABASE_PROVIDER_KEY = "Database.DatabaseProvider";
        private const string CONNECTION_STRING_KEY = "ConnectionStrings.MainDatabaseContext";
        private const string DEFAULT_LANGUAGE_KEY = "Localization.DefaultLanguage";

        private const string KESTREL_ENDPOINTS_KEY = "Kestrel.Endpoints";
        /// <summary>
        /// The three endpoint keys are treated as alternatives; the loaders read the first one
        /// present, in the order cert store, cert file, plain HTTP.
        /// </summary>
        private const string KESTREL_CERTSTORE_KEY = "Kestrel.Endpoints.HttpsInlineCertStore";
        private const string KESTREL_HTTP_KEY = "Kestrel.Endpoints.Http";
        private const string KESTREL_CERTFILE_KEY = "Kestrel.Endpoints.HttpsInlineCertFile";
        private const string COMM_PORT_KEY = "Gen1Controllers.Communication.TCP.ListenPort";
        private const string FWUPDATER_PORT_KEY = "Gen1Controllers.Firmware.UDPServer.ListenPort";

        public FileSettingsManager(IPathLocator pathLocator)
        {
            _pathLocator = pathLocator;
        }

        public WebServerOptions LoadWebServer()
        {
            // Returned with its default values when the settings file is absent, so callers get an
            // object rather than null.
            WebServerOptions settings = new WebServerOptions();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    // StartName is the WMI property holding the account the Windows service runs
                    // as; any failure, such as the service not being installed, leaves Username
                    // unset.
                    ManagementObject wmi_HD = new ManagementObject("Win32_Service.Name='" + Vendor.WebServerService + "'");
                    settings.Username = wmi_HD["startname"].ToString();
                }
                catch (Exception)
                {

                }

            }

            // From here on every read expects the file to be a JSON object holding the database
            // provider, connection string and language keys.
            if (!File.Exists(_pathLocator.WebServerAppSettingsPath)) return settings;

            string rawJson = File.ReadAllText(_pathLocator.WebServerAppSettingsPath);
            JObject json = JsonConvert.DeserializeObject(rawJson) as JObject;

            // TryParse matches the enum name case-sensitively; an unknown or misspelled value
            // keeps the default provider instead of throwing.
            if (Enum.TryParse<DatabaseProviderType>(json.SelectToken(DATABASE_PROVIDER_KEY).Value<string>(), out DatabaseProviderType dbType))
                settings.DatabaseProvider = dbType;

            settings.ConnectionString = json.SelectToken(CONNECTION_STRING_KEY).Value<string>();
            settings.DefaultLanguage = json.SelectToken(DEFAULT_LANGUAGE_KEY).Value<string>();

            string kestrelUrl = string.Empty;
            // Only the first matching endpoint is read; its Url supplies the port below, and the
            // cert store branch also records the store name and subject.
            if (json.SelectToken(KESTREL_CERTSTORE_KEY) != null)
            {
                kestrelUrl = json.SelectToken(KESTREL_CERTSTORE_KEY).SelectToken("Url").Value<string>();
                if (Enum.TryParse<StoreName>(json.SelectToken(KESTREL_CERTSTORE_KEY).SelectToken("Certificate.Store")
                    .Value<string>(), out StoreName cName))
                    settings.CertStore = cName;

                settings.CertSubject = json.SelectToken(KESTREL_CERTSTORE_KEY).SelectToken("Certificate.Subject").Value<string>();
            }
            else if (json.SelectToken(KESTREL_CERTFILE_KEY) != null)
            {
                kestrelUrl = json.SelectToken(KESTREL_CERTFILE_KEY).SelectToken("Url").Value<string>();
                settings.CertPath = json.SelectToken(KESTREL_CERTFILE_KEY).SelectToken("Certificate.Path").Value<string>();
            }
            else if (json.SelectToken(KESTREL_HTTP_KEY) != null)
                kestrelUrl = json.SelectToken(KESTREL_HTTP_KEY).SelectToken("Url").Value<string>();

            if (!string.IsNullOrEmpty(kestrelUrl))
            {
                string url = kestrelUrl.Split(';')[0];
                if (int.TryParse(url.Substring(url.LastIndexOf(':') + 1), out int port))
                    settings.Port = port;
            }

            // The TCP listen port is optional, so it is read only when the key exists.
            if (json.SelectToken(COMM_PORT_KEY) != null)
                settings.CommPort = json.SelectToken(COMM_PORT_KEY).Value<int>();

            return settings;
        }

        /// <summary>
        /// Follows the same flow as LoadWebServer for the system manager's file. It reads only the
        /// service account, the endpoint certificate and the port; this file has no database,
        /// language or TCP port keys.
        /// </summary>
        public SystemManagerOptions LoadSystemManager()
        {
            SystemManagerOptions settings = new SystemManagerOptions();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    ManagementObject wmi_HD = new ManagementObject("Win32_Service.Name='" + Vendor.SysManagerService + "'");
                    settings.Username = wmi_HD["startname"].ToString();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed " + e.Message);
                }

            }

            if (!File.Exists(_pathLocator.SystemManagerAppSettingsPath)) return settings;

            string rawJson = File.ReadAllText(_pathLocator.SystemManagerAppSettingsPath);
            JObject json = JsonConvert.DeserializeObject(rawJson) as JObject;

            string kestrelUrl = string.Empty;
            if (json.SelectToken(KESTREL_CERTSTORE_KEY) != null)
            {
                kestrelUrl = json.SelectToken(KESTREL_CERTSTORE_KEY).SelectToken("Url").Value<string>();
                if (Enum.TryParse<StoreName>(json.SelectToken(KESTREL_CERTSTORE_KEY).SelectToken("Certificate.Store")
                    .Value<string>(), out StoreName cName))
                    settings.CertStore = cName;

                settings.CertSubject = json.SelectToken(KESTREL_CERTSTORE_KEY).SelectToken("Certificate.Subject").Value<string>();
            }
            else if (json.SelectToken(KESTREL_CERTFILE_KEY) != null)
            {
                kestrelUrl = json.SelectToken(KESTREL_CERTFILE_KEY).SelectToken("Url").Value<string>();
                settings.CertPath = json.SelectToken(KESTREL_CERTFILE_KEY).SelectToken("Certificate.Path").Value<string>();
            }
            else if (json.SelectToken(KESTREL_HTTP_KEY) != null)
                kestrelUrl = json.SelectToken(KESTREL_HTTP_KEY).SelectToken("Url").Value<string>();

            if (!string.IsNullOrEmpty(kestrelUrl))
            {
                string url = kestrelUrl.Split(';')[0];
                if (int.TryParse(url.Substring(url.LastIndexOf(':') + 1), out int port))
                    settings.Port = port;
            }

            return settings;
        }

        /// <summary>
        /// Reads only the certificate-file and plain HTTP endpoints. If this file holds only a cert
        /// store endpoint, Port and the certificate fields stay at their defaults.
        /// </summary>
        public SchlageServerOptions LoadSchlageServer()
        {
            var settings = new SchlageServerOptions();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    ManagementObject wmi_HD = new ManagementObject("Win32_Service.Name='" + Vendor.SchlageServerService + "'");
                    settings.Username = wmi_HD["startname"].ToString();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed " + e.Message);
                }

            }

            if (!File.Exists(_pathLocator.SchlageServerAppSettingsPath)) return settings;

            string rawJson = File.ReadAllText(_pathLocator.SchlageServerAppSettingsPath);
            JObject json = JsonConvert.DeserializeObject(rawJson) as JObject;

            string kestrelUrl = string.Empty;

            if (json.SelectToken(KESTREL_CERTFILE_KEY) != null)
            {
                kestrelUrl = json.SelectToken(KESTREL_CERTFILE_KEY).SelectToken("Url").Value<string>();
                settings.CertPath = json.SelectToken(KESTREL_CERTFILE_KEY).SelectToken("Certificate.Path").Value<string>();
            }
            else if (json.SelectToken(KESTREL_HTTP_KEY) != null)
                kestrelUrl = json.SelectToken(KESTREL_HTTP_KEY).SelectToken("Url").Value<string>();

            if (!string.IsNullOrEmpty(kestrelUrl))
            {
                string url = kestrelUrl.Split(';')[0];
                if (int.TryParse(url.Substring(url.LastIndexOf(':') + 1), out int port))
                    settings.Port = port;
            }

            return settings;
        }

        public RENBELIXServerOptions LoadRENBELIXServer()
        {
            var settings = new RENBELIXServerOptions();

            if (!File.Exists(_pathLocator.RENBELIXServerAppSettingsPath)) return settings;

            // The alarm server's own file holds its options under "ServerOptions", the section
            // AppConfig maps.
            string rawJson = File.ReadAllText(_pathLocator.RENBELIXServerAppSettingsPath);

            // Both a JSON null document and a missing section fall back to the default options
            // created above.
            return JsonConvert.DeserializeObject<AppConfig>(rawJson)?.ServerOptions ?? settings;
        }

        /// <summary>
        /// Throws if the file is missing, then replaces the provider and language values. It picks
        /// the endpoint from the options (cert store first, then cert path, else an existing HTTP
        /// endpoint) and rewrites that endpoint's port, and finally writes the TCP port keys.
        /// </summary>
        public async Task Save(WebServerOptions settings)
        {
            if (!File.Exists(_pathLocator.WebServerAppSettingsPath))
                throw new FileNotFoundException("Failed to locate WebServer appsettings.json file at " + _pathLocator.WebServerAppSettingsPath);

            string rawJson = await File.ReadAllTextAsync(_pathLocator.WebServerAppSettingsPath);
            JObject json = JsonConvert.DeserializeObject(rawJson) as JObject;
            // Replace needs the key to exist already; the provider is stored by enum name so
            // LoadWebServer's TryParse can read it back.
            json.SelectToken(DATABASE_PROVIDER_KEY).Replace(settings.DatabaseProvider.ToString());
            json.SelectToken(DEFAULT_LANGUAGE_KEY).Replace(settings.DefaultLanguage);

            JToken kestrelObject = null;
            if (settings.CertStore.HasValue)
            {
                // When no cert store endpoint exists yet, every existing endpoint is removed and a
                // single new one is added, so switching certificate mode leaves exactly one
                // endpoint.
                if (json.SelectToken(KESTREL_CERTSTORE_KEY) == null)
                {
                    JObject endpoints = json.SelectToken(KESTREL_ENDPOINTS_KEY) as JObject;
                    // The 11001 in this template is overwritten by the port step below, which puts
                    // settings.Port in its place.
                    kestrelObject = new JProperty("HttpsInlineCertStore", JToken.FromObject(new
                    {
                        Url = $"https://*:11001",
                        Protocols = "Http1",
                        Certificate = new {
                            Store = settings.CertStore.ToString(),
                            Subject = settings.CertSubject,
                            Location = "LocalMachine",
                            AllowInvalid = true
                        }
                    }));

                    endpoints.RemoveAll();
                    endpoints.Add(kestrelObject);
                    // Re-fetched as the property's value object, because the port step reads Url
                    // with SelectToken, which needs the object rather than the JProperty wrapping
                    // it.
                    kestrelObject = endpoints["HttpsInlineCertStore"];
                }
                else
                {
                    // An existing cert store endpoint keeps its Url, Location and other fields;
                    // only the store and subject change.
                    kestrelObject = json.SelectToken(KESTREL_CERTSTORE_KEY);
                    kestrelObject.SelectToken("Certificate.Store").Replace(settings.CertStore.ToString());
                    kestrelObject.SelectToken("Certificate.Subject").Replace(settings.CertSubject.ToString());
                }
            }
            else if (!string.IsNullOrEmpty(settings.CertPath))
            {
                if (json.SelectToken(KESTREL_CERTFILE_KEY) == null)
                {
                    JObject endpoints = json.SelectToken(KESTREL_ENDPOINTS_KEY) as JObject;
                    kestrelObject = new JProperty("HttpsInlineCertFile", JToken.FromObject(new
                    {
                        Url = $"https://*:11001",
                        Protocols = "Http1",
                        Certificate = new
                        {
                            Path = settings.CertPath.ToString(),
                            AllowInvalid = true
                        }
                    }));

                    endpoints.RemoveAll();
                    endpoints.Add(kestrelObject);
                    kestrelObject = endpoints["HttpsInlineCertFile"];
                }
                else
                {
                    kestrelObject = json.SelectToken(KESTREL_CERTFILE_KEY);
                    kestrelObject.SelectToken("Certificate.Path").Replace(settings.CertPath);
                }
            }
            else if (json.SelectToken(KESTREL_HTTP_KEY) != null)
                kestrelObject = json.SelectToken(KESTREL_HTTP_KEY);


            if (kestrelObject != null)
            {
                string kestrelUrl = kestrelObject.SelectToken("Url").Value<string>();
                string[] splitUrl = kestrelUrl.Split(';');
                if (splitUrl[0].IndexOf(':') == -1)
                    splitUrl[0] = $"https://*:{settings.Port}";
                else
                    splitUrl[0] = splitUrl[0].Substring(0, splitUrl[0].LastIndexOf(':') + 1) + settings.Port;

                kestrelObject.SelectToken("Url").Replace(string.Join(";", splitUrl));
            }

            //Add communication port
            json.SelectToken(COMM_PORT_KEY).Replace(settings.CommPort);

            //Add firmware updater port
            json.SelectToken(FWUPDATER_PORT_KEY).Replace(settings.CommPort);

            // The whole tree is serialized back, so keys this method never touched are written out
            // as they were read.
            await File.WriteAllTextAsync(_pathLocator.WebServerAppSettingsPath, JsonConvert.SerializeObject(json, Formatting.Indented));
        }

        /// <summary>
        /// Applies the same endpoint and port logic as the web server Save to the system manager's
        /// file, but writes no database, language or TCP port keys.
        /// </summary>
        public async Task Save(SystemManagerOptions settings)
        {
            if (!File.Exists(_pathLocator.SystemManagerAppSettingsPath))
                throw new FileNotFoundException("Failed to locate SysManager appsettings.json file at " + _pathLocator.SystemManagerAppSettingsPath);

            string rawJson = await File.ReadAllTextAsync(_pathLocator.SystemManagerAppSettingsPath);
            JObject json = JsonConvert.DeserializeObject(rawJson) as JObject;

            JToken kestrelObject = null;
            if (settings.CertStore.HasValue)
            {
                if (json.SelectToken(KESTREL_CERTSTORE_KEY) == null)
                {
                    JObject endpoints = json.SelectToken(KESTREL_ENDPOINTS_KEY) as JObject;
                    kestrelObject = new JProperty("HttpsInlineCertStore", JToken.FromObject(new
                    {
                        Url = $"https://*:11001",
                        Protocols = "Http1",
                        Certificate = new
                        {
                            Store = settings.CertStore.ToString(),
                            Subject = settings.CertSubject,
                            Location = "LocalMachine",
                            AllowInvalid = true
                        }
                    }));

                    endpoints.RemoveAll();
                    endpoints.Add(kestrelObject);
                    kestrelObject = endpoints["HttpsInlineCertStore"];
                }
                else
                {
                    kestrelObject = json.SelectToken(KESTREL_CERTSTORE_KEY);
                    kestrelObject.SelectToken("Certificate.Store").Replace(settings.CertStore.ToString());
                    kestrelObject.SelectToken("Certificate.Subject").Replace(settings.CertSubject.ToString());
                }
            }
            else if (!string.IsNullOrEmpty(settings.CertPath))
            {
                if (json.SelectToken(KESTREL_CERTFILE_KEY) == null)
                {
                    JObject endpoints = json.SelectToken(KESTREL_ENDPOINTS_KEY) as JObject;
                    kestrelObject = new JProperty("HttpsInlineCertFile", JToken.FromObject(new
                    {
                        Url = $"https://*:11001",
                        Protocols = "Http1",
                        Certificate = new
                        {
                            Path = settings.CertPath.ToString(),
                            AllowInvalid = true
                        }
                    }));

                    endpoints.RemoveAll();
                    endpoints.Add(kestrelObject);
                    kestrelObject = endpoints["HttpsInlineCertFile"];
                }
                else
                {
                    kestrelObject = json.SelectToken(KESTREL_CERTFILE_KEY);
                    kestrelObject.SelectToken("Certificate.Path").Replace(settings.CertPath);
                }
            }
            else if (json.SelectToken(KESTREL_HTTP_KEY) != null)
                kestrelObject = json.SelectToken(KESTREL_HTTP_KEY);

            if (kestrelObject != null)
            {
                string kestrelUrl = kestrelObject.SelectToken("Url").Value<string>();
                string[] splitUrl = kestrelUrl.Split(';');
                if (splitUrl[0].IndexOf(':') == -1)
                    splitUrl[0] = $"https://*:{settings.Port}";
                else
                    splitUrl[0] = splitUrl[0].Substring(0, splitUrl[0].LastIndexOf(':') + 1) + settings.Port;

                kestrelObject.SelectToken("Url").Replace(string.Join(";", splitUrl));
            }

            await File.WriteAllTextAsync(_pathLocator.SystemManagerAppSettingsPath, JsonConvert.SerializeObject(json, Formatting.Indented));
        }
    }
}
