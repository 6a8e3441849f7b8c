/*
 * Keeps a JSON file in the config folder recording panels and gateways that connected without
 * being otherwise known, and lets them be listed per tenant, associated with or detached from a
 * tenant, and removed. Every read goes through the Config property, which calls Load. Load rereads
 * the file only when its last-write time differs from the one recorded after the previous read or
 * save; otherwise it returns the cached object. Mutating methods change panels in that cached
 * object and then call Save, which rewrites the whole file and records its new write time. Panels
 * are matched by exact comparison of the MacAddress string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers
{
    public class UnknownPanelTracker : Controllers.IUnknownPanelTracker
    {
        private readonly IPathLocator _pathLocator;
        private readonly IMultiTenantConfigurationManager _multiTenantManager;
        private readonly ITimeProvider _timeProvider;
        private readonly IVendorFeatures _vendorFeatures;

        /// <summary>
        /// _LockObj guards reading the file in Load and the serialization step in Save, while
        /// _WriteObj covers whole saves; both are static, so every tracker instance shares them.
        /// </summary>
        private static readonly object _LockObj = new object();
        private static readonly object _WriteObj = new object();
        private const string FILE_NAME = "UnknownPanels-new.json";
        private UnknownPanelConfig config;
        /// <summary>
        /// Write time of the file as last read or saved; MinValue means nothing has been read yet.
        /// </summary>
        private DateTime lastWrite = DateTime.MinValue;
        /// <summary>
        /// Numbering for new gateway names; it belongs to this instance, starts at 1 and is not
        /// stored in the file, so it restarts with a new instance.
        /// </summary>
        private int unknownGatewayCount = 1;

        public UnknownPanelTracker(IMultiTenantConfigurationManager multiTenantManager, IPathLocator pathLocator, ITimeProvider timeProvider, IVendorFeatures vendorFeatures)
        {
            this._multiTenantManager = multiTenantManager;
            this._timeProvider = timeProvider;
            this._pathLocator = pathLocator;
            this._vendorFeatures = vendorFeatures;
        }

        public string FullPath
        {
            // The file always sits directly under the configured config path.
            get { return System.IO.Path.Combine(this._pathLocator.ConfigPath, FILE_NAME); }
        }


        /// <summary>
        /// Each access calls Load, so several uses within one method may each get a freshly reread
        /// object if the file changed in between.
        /// </summary>
        public UnknownPanelConfig Config
        {
            get { return this.Load(); }
        }

        public List<UnknownPanel> GetPanels(Guid tenantId)
        {
            // Guid.Empty returns the stored list itself rather than a filtered copy; any other
            // tenant gets a new list of its matching panels only.
            if (tenantId == Guid.Empty)
                return this.Config.Panels;
            else
                return this.Config.Panels.Where(e => e.Tenant.HasValue && e.Tenant.Value == tenantId).ToList();
        }

        public UnknownPanel? Track(PreLoginPanelCommand preLogin, string model)
        {
            bool save = false;
            // An all-F MAC is not tracked and yields null.
            if (preLogin.MacAddress == "FFFFFFFFFFFF") return null;
            var panel = this.Config.Panels.Where(e => e.MacAddress == preLogin.MacAddress).FirstOrDefault();
            if (panel != null)
            {
                // The new connection time is only in memory; it reaches the file only if one of
                // the changes below triggers a save, or a later save writes it.
                panel.LastConnection = this._timeProvider.Now();
                // For old-format prelogins the stored network details are left as they are and
                // nothing is saved.
                if (!preLogin.IsNewFormat)
                    return panel;
                // Stored addresses are strings, so they are parsed back and compared as IPAddress
                // values; an empty stored value always counts as changed.
                if (String.IsNullOrEmpty(panel.IPAddress) || !IPAddress.Parse(panel.IPAddress).Equals(preLogin.PanelActualIP))
                {
                    panel.IPAddress = preLogin.PanelActualIP.ToString();
                    save = true;
                }
                if (preLogin.ConnectionMode != panel.ConnectionMode)
                {
                    panel.ConnectionMode = preLogin.ConnectionMode;
                    save = true;
                }
                // Configured IP, mask, gateway and DNS are compared only in static mode; in DHCP
                // mode the stored values are kept.
                if (preLogin.ConnectionMode == TCPConnectionMode.Static)
                {
                    if (String.IsNullOrEmpty(panel.ConfiguredIP) || !IPAddress.Parse(panel.ConfiguredIP).Equals(preLogin.PanelConfiguredIP))
                    {
                        panel.ConfiguredIP = preLogin.PanelConfiguredIP.ToString();
                        save = true;
                    }
                    if (String.IsNullOrEmpty(panel.SubnetMask) || !IPAddress.Parse(panel.SubnetMask).Equals(preLogin.SubnetMask))
                    {
                        panel.SubnetMask = preLogin.SubnetMask.ToString();
                        save = true;
                    }
                    if (String.IsNullOrEmpty(panel.Gateway) || !IPAddress.Parse(panel.Gateway).Equals(preLogin.Gateway))
                    {
                        panel.Gateway = preLogin.Gateway.ToString();
                        save = true;
                    }
                    if (String.IsNullOrEmpty(panel.DNS) || !IPAddress.Parse(panel.DNS).Equals(preLogin.DNS))
                    {
                        panel.DNS = preLogin.DNS.ToString();
                        save = true;
                    }
                }
            }
            else
            {
                // The tenant is looked up by MAC; with no match the panel gets Guid.Empty, which
                // GetPanels treats as the all-tenants filter rather than as a tenant.
                var tenant = this._multiTenantManager.GetTenantConfigByMAC(preLogin.MacAddress);
                // Valid here accepts an unspecified partner or one matching the vendor's partner.
                panel = new UnknownPanel
                {
                    Name = preLogin.PanelName,
                    MacAddress = preLogin.MacAddress,
                    FirstConnection = this._timeProvider.Now(),
                    LastConnection = this._timeProvider.Now(),
                    ConnectionMode = TCPConnectionMode.DHCP,
                    Model = model,
                    Tenant = tenant?.Id ?? Guid.Empty,
                    OEM = preLogin.OEMPartner,
                    Valid = preLogin.OEMPartner == OEMPartner.Unspecified || preLogin.OEMPartner == this._vendorFeatures.OEMPartner
                };
                if (preLogin.IsNewFormat)
                {
                    panel.Firmware = preLogin.FirmwareVersion;
                    panel.IPAddress = preLogin.PanelActualIP.ToString();
                    panel.ConfiguredIP = preLogin.PanelConfiguredIP.ToString();
                    panel.SubnetMask = preLogin.SubnetMask.ToString();
                    panel.Gateway = preLogin.Gateway.ToString();
                    panel.DNS = preLogin.DNS.ToString();
                    panel.ConnectionMode = preLogin.ConnectionMode;
                    panel.OEM = preLogin.OEMPartner;
                    // For new-format prelogins Valid is recomputed, so an unspecified partner no
                    // longer counts: Unspecified gives true above but false here unless the
                    // vendor's partner is also Unspecified.
                    panel.Valid = preLogin.OEMPartner == this._vendorFeatures.OEMPartner;
                }
                this.Config.Panels.Add(panel);
                save = true;
            }
            if (save)
                this.Save(this.Config);
            return panel;
        }

        public UnknownPanel TrackEngageGateway(string iPAddress, string serialNumber, Guid tenantId)
        {
            // The serial number is normalized by dropping leading zeros and upper-casing, so
            // "00ab12" becomes "AB12", and that form is stored as the MacAddress.
            UnknownPanel? panel = this.Config.Panels.Where(e => e.MacAddress == serialNumber.TrimStart('0').ToUpper()).FirstOrDefault();
            if (panel == null)
            {
                panel = new UnknownPanel();
                panel.Name = "Unknown Gateway " + this.unknownGatewayCount;
                panel.MacAddress = serialNumber.TrimStart('0').ToUpper();
                panel.FirstConnection = this._timeProvider.Now();
                panel.LastConnection = this._timeProvider.Now();
                panel.ConnectionMode = TCPConnectionMode.DHCP;
                panel.Model = "Engage-Gateway";
                panel.Tenant = tenantId;
                panel.IPAddress = iPAddress;
                panel.Firmware = new FirmwareVersion { TypeOfDevice = FirmwareDeviceType.EngageGateway };
                panel.Valid = true;
                // The counter advances only when a new gateway entry is added.
                this.unknownGatewayCount++;
                this.Config.Panels.Add(panel);
            }
            else
            {
                // An existing gateway takes the latest IP and tenant on every call.
                panel.LastConnection = this._timeProvider.Now();
                panel.IPAddress = iPAddress;
                panel.Tenant = tenantId;
            }

            // Unlike Track, this always saves, even when only the connection time changed.
            this.Save(this.Config);

            return panel;
        }

        public void Associate(string macAddress, Guid tenant)
        {
            // Only the first panel with that MAC is affected; with no match nothing is saved.
            var panel = this.Config.Panels.Where(e => e.MacAddress == macAddress).FirstOrDefault();
            if (panel == null) return;
            panel.Tenant = tenant;
            this.Save(this.Config);
        }

        public void Associate(IEnumerable<string> macAddresses, Guid tenant)
        {
            // Unmatched addresses are skipped, and the file is written once after the loop even
            // when none matched.
            foreach (var mac in macAddresses)
            {
                var panel = this.Config.Panels.Where(e => e.MacAddress == mac).FirstOrDefault();
                if (panel == null) continue;
                panel.Tenant = tenant;
            }
            this.Save(this.Config);
        }

        public void Unassociate(Guid tenant)
        {
            // Clears the tenant on every panel of that tenant, and saves even if none matched.
            foreach (var panel in this.Config.Panels.Where(e => e.Tenant.HasValue && e.Tenant.Value == tenant))
            {
                panel.Tenant = null;
            }
            this.Save(this.Config);
        }

        public void Unassociate(string macAddress)
        {
            var panel = this.Config.Panels.Where(e => e.MacAddress == macAddress).FirstOrDefault();
            if (panel == null) return;
            panel.Tenant = null;
            this.Save(this.Config);
        }

        public void Remove(string macAddress)
        {
            // Only the first matching entry is removed; with no match nothing is saved.
            var panel = this.Config.Panels.Where(e => e.MacAddress == macAddress).FirstOrDefault();
            if (panel == null) return;
            this.Config.Panels.Remove(panel);
            this.Save(this.Config);
        }

        private UnknownPanelConfig Load()
        {
            // Cache hit when the file's write time equals the one recorded at the last read or
            // save.
            if (this.lastWrite == File.GetLastWriteTime(this.FullPath)) return this.config;
            if (!File.Exists(this.FullPath))
            {
                // With no file, any in-memory config is kept or an empty one is created; nothing
                // is written until a save.
                this.config ??= new UnknownPanelConfig();
                return this.config;
            }
            lock (_LockObj)
            {
                using (FileStream stream = new FileStream(this.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (TextReader txtReader = new StreamReader(stream))
                using (JsonReader reader = new JsonTextReader(txtReader))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    try
                    {
                        this.config = serializer.Deserialize<UnknownPanelConfig>(reader);
                        // The write time is recorded only after a successful parse, so after a
                        // failed parse the file is reread on the next access.
                        this.lastWrite = File.GetLastWriteTime(this.FullPath);
                        // A null result, as from an empty file, is replaced by an empty config.
                        if (this.config == null)
                            this.config = new UnknownPanelConfig();
                    }
                    catch (Exception)
                    {
                        // Any read or parse error yields an empty config, which a later Save then
                        // writes to the file.
                        this.config = new UnknownPanelConfig();
                    }
                    return this.config;
                }
            }
        }

        private void Save(UnknownPanelConfig config)
        {
            lock (_WriteObj)
            {
                // FileMode.Create truncates or creates the file, so the whole panel list is
                // rewritten each time.
                using (FileStream stream = new FileStream(this.FullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (TextWriter txtWriter = new StreamWriter(stream))
                using (JsonWriter writer = new JsonTextWriter(txtWriter))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    // Serialization holds the same lock Load uses while reading, so a Load on
                    // another thread cannot read during this step.
                    lock (_LockObj)
                    {
                        serializer.Serialize(writer, config);
                    }
                }
                // Recording the new write time lets the next Load return the cached object instead
                // of rereading what was just written.
                this.lastWrite = File.GetLastWriteTime(this.FullPath);
            }
        }
    }

    /// <summary>
    /// Root object of the JSON file; Panels starts as an empty list, so a new config is never
    /// without one.
    /// </summary>
    public class UnknownPanelConfig
    {
        public UnknownPanelConfig()
        {
            this.Panels = new List<UnknownPanel>();
        }

        public List<UnknownPanel> Panels { get; set; }
    }

    /// <summary>
    /// One tracked panel or gateway as stored in the JSON file; the IP fields hold address strings
    /// that Track parses back for comparison.
    /// </summary>
    public class UnknownPanel
    {
        public string Name { get; set; }

        public string MacAddress { get; set; }

        public string? IPAddress { get; set; }

        public FirmwareVersion? Firmware { get; set; }

        public DateTime FirstConnection { get; set; }

        public DateTime LastConnection { get; set; }

        public Guid? Tenant { get; set; }

        public string? ConfiguredIP { get; set; }

        public string? SubnetMask { get; set; }

        public string? Gateway { get; set; }

        public string? DNS { get; set; }

        public TCPConnectionMode ConnectionMode { get; set; }

        public string? Model { get; set; }

        public OEMPartner? OEM { get; set; }

        public bool Valid { get; set; }

        public string FirmwareType
        {
            get
            {
                // No firmware, or the Unknown device type, gives an empty string.
                if (!this.Firmware.HasValue || this.Firmware.Value.TypeOfDevice == FirmwareDeviceType.Unknown) return String.Empty;
                return this.Firmware.Value.TypeOfDevice.ToString();
            }
        }

        public DateTime FirmwareDate
        {
            get
            {
                // No firmware gives DateTime.MinValue.
                if (!this.Firmware.HasValue) return DateTime.MinValue;
                return this.Firmware.Value.FirmwareDate;
            }
        }
    }
}
