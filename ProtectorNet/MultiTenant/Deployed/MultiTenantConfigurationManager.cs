using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Abstract;

namespace ProtectorNet.MultiTenant.Deployed
{
    /// <summary>
    /// The tenants of this server. In single-tenant mode there is one tenant, a SoloTenantConfig
    /// with id Guid.Empty on the program's MainDatabaseContext connection string, which every
    /// lookup finds. In multi-tenant mode the tenants live in the settings' JSON file: lookups by
    /// id, endpoint, panel MAC or alarm integration id search the enabled ones, and changes are
    /// written back to the file, which StartMonitor reloads when it changes (raising OnTenantRemove
    /// for each tenant no longer in it). The file also keeps the server address and the dealer's
    /// name, phone, site and e-mail (the System Manager's system settings), read back with the tenants.
    /// </summary>
    public class MultiTenantConfigurationManager : IMultiTenantConfigurationManager
    {
        private readonly IConfiguration _configuration;
        private readonly SSPMultiTenantSettings _settings;
        private readonly ILogger<MultiTenantConfigurationManager> _log;
        private readonly object _lock = new();
        private List<TenantConfig> _tenants = new();
        private TenantConfig _solo;
        private FileSystemWatcher _watcher;

        public event EventHandler<Guid> OnTenantRemove;

        public MultiTenantConfigurationManager(IConfiguration configuration, IOptions<SSPMultiTenantSettings> settings, ILogger<MultiTenantConfigurationManager> log)
        {
            _configuration = configuration;
            _settings = settings.Value;
            _log = log;
            _solo = new SoloTenantConfig(configuration, null);
            Load();
        }

        public string ServerAddress { get; set; }
        /// <summary>
        /// On by the setting, or once the tenants file holds tenants: the System Manager's conversion
        /// of a single-site install writes its first tenant there while the web server is stopped.
        /// </summary>
        public bool MultiTenantMode => _settings.MultiTenantMode || _tenants.Count > 0;
        public string DealerName { get; set; }
        public string DealerPhone { get; set; }
        public string DealerSite { get; set; }
        public string DealerEmail { get; set; }

        public void StartMonitor()
        {
            if (!MultiTenantMode || _watcher != null)
                return;
            var path = Path.GetFullPath(_settings.TenantsFile);
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path)) { EnableRaisingEvents = true };
            _watcher.Changed += (_, _) => Load();
        }

        public Task<TenantConfig> FindTenant(string tenantId)
            => Guid.TryParse(tenantId, out var id) ? FindTenant(id) : Task.FromResult<TenantConfig>(null);

        public Task<TenantConfig> FindTenant(Guid tenantId)
        {
            if (!MultiTenantMode)
                return Task.FromResult(tenantId == Guid.Empty ? _solo : null);
            lock (_lock)
                return Task.FromResult(_tenants.FirstOrDefault(a => a.Id == tenantId));
        }

        public Task Refresh(ICustomerInfo customer)
        {
            if (!MultiTenantMode)
                _solo = new SoloTenantConfig(_configuration, customer);
            ServerAddress = customer?.ServerAddress;
            DealerName = customer?.DealerName;
            DealerPhone = customer?.DealerPhoneNumber;
            DealerSite = customer?.DealerWebsite;
            DealerEmail = customer?.DealerEmail;
            return Task.CompletedTask;
        }

        public async Task<TenantConfig> AddTenant(TenantConfig tenant, bool save = true)
        {
            lock (_lock)
                _tenants.Add(tenant);
            if (save) await Save();
            return tenant;
        }

        public async Task<TenantConfig> UpdateTenant(TenantConfig updated, bool save = true)
        {
            lock (_lock)
            {
                var index = _tenants.FindIndex(a => a.Id == updated.Id);
                if (index < 0) return null;
                _tenants[index] = updated;
            }
            if (save) await Save();
            return updated;
        }

        public async Task<TenantConfig> RemoveTenant(Guid id, bool save = true)
        {
            TenantConfig removed;
            lock (_lock)
            {
                removed = _tenants.FirstOrDefault(a => a.Id == id);
                if (removed == null) return null;
                _tenants.Remove(removed);
            }
            if (save) await Save();
            OnTenantRemove?.Invoke(this, id);
            return removed;
        }

        public TenantConfig GetTenantConfigByEndpoint(string endpoint) => Match(a => a.EndPoints, endpoint);
        public TenantConfig GetTenantConfigByMAC(string panelMAC) => Match(a => a.AssociatedMacAddresses, panelMAC);
        public TenantConfig GetTenantConfigByRENBELIXIntegrationId(string integrationId) => Match(a => a.RENBELIXIntegrationIds, integrationId);

        /// <summary>
        /// The single tenant answers every lookup; otherwise the first tenant listing the value
        /// (compared without case) does, enabled or not: a new tenant is disabled until its first
        /// run, which comes to it by its endpoint.
        /// </summary>
        private TenantConfig Match(Func<TenantConfig, IEnumerable<string>> values, string value)
        {
            if (!MultiTenantMode)
                return _solo;
            lock (_lock)
                return _tenants.FirstOrDefault(a => values(a).Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase)));
        }

        public TenantConfig GetDefaulTenant(ICustomerInfo customer) => new SoloTenantConfig(_configuration, customer);

        public IEnumerable<TenantConfig> GetEnabledTenants() => GetAllTenants().Where(a => a.Enabled).ToList();

        public IEnumerable<TenantConfig> GetAllTenants()
        {
            if (!MultiTenantMode)
                return new[] { _solo };
            lock (_lock)
                return _tenants.ToList();
        }

        public async Task Save()
        {
            FileRecord file;
            lock (_lock)
                file = new FileRecord
                {
                    ServerAddress = ServerAddress, DealerName = DealerName, DealerPhone = DealerPhone, DealerSite = DealerSite, DealerEmail = DealerEmail,
                    Tenants = _tenants.Select(TenantRecord.From).ToList()
                };
            await File.WriteAllTextAsync(_settings.TenantsFile, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
        }

        private void Load()
        {
            try
            {
                if (!File.Exists(_settings.TenantsFile))
                    return;
                var text = File.ReadAllText(_settings.TenantsFile);
                // The other program is writing the file (it is emptied first); its next change event brings the content.
                if (string.IsNullOrWhiteSpace(text))
                    return;
                List<TenantRecord> records;
                // A file of the tenants alone (written before it kept the settings) leaves the settings as they are.
                if (text.TrimStart().StartsWith('['))
                    records = JsonSerializer.Deserialize<List<TenantRecord>>(text) ?? new();
                else
                {
                    var file = JsonSerializer.Deserialize<FileRecord>(text);
                    (ServerAddress, DealerName, DealerPhone, DealerSite, DealerEmail) = (file.ServerAddress, file.DealerName, file.DealerPhone, file.DealerSite, file.DealerEmail);
                    records = file.Tenants ?? new();
                }
                var loaded = records.Select(a => a.ToConfig()).ToList();
                List<TenantConfig> removed;
                lock (_lock)
                {
                    removed = _tenants.Where(a => loaded.All(b => b.Id != a.Id)).ToList();
                    _tenants = loaded;
                }
                // A tenant gone from the file (removed by another program) is removed here too.
                foreach (var tenant in removed)
                    OnTenantRemove?.Invoke(this, tenant.Id);
            }
            catch (Exception ex) when (ex is IOException or JsonException)
            {
                _log.LogError(ex, "Could not read the tenants from {0}", _settings.TenantsFile);
            }
        }

        /// <summary>
        /// The tenants file: the system settings and the tenants.
        /// </summary>
        private class FileRecord
        {
            public string ServerAddress { get; set; }
            public string DealerName { get; set; }
            public string DealerPhone { get; set; }
            public string DealerSite { get; set; }
            public string DealerEmail { get; set; }
            public List<TenantRecord> Tenants { get; set; } = new();
        }

        /// <summary>
        /// A tenant as it is written to the tenants file.
        /// </summary>
        private class TenantRecord
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string ConnectionString { get; set; }
            public bool Enabled { get; set; }
            public bool Activated { get; set; }
            public string ServerAddress { get; set; }
            public string DealerEmail { get; set; }
            public string DealerName { get; set; }
            public string DealerPhone { get; set; }
            public string DealerSite { get; set; }
            public List<string> EndPoints { get; set; } = new();
            public List<string> MacAddresses { get; set; } = new();
            public List<string> IntegrationIds { get; set; } = new();

            public static TenantRecord From(TenantConfig a) => new()
            {
                Id = a.Id, Name = a.Name, ConnectionString = a.ConnectionString, Enabled = a.Enabled, Activated = a.Activated,
                ServerAddress = a.ServerAddress, DealerEmail = a.DealerEmail, DealerName = a.DealerName, DealerPhone = a.DealerPhone, DealerSite = a.DealerSite,
                EndPoints = a.EndPoints.ToList(), MacAddresses = a.AssociatedMacAddresses.ToList(), IntegrationIds = a.RENBELIXIntegrationIds.ToList()
            };

            public TenantConfig ToConfig()
            {
                var config = new MultiTenantConfig
                {
                    Id = Id, Name = Name, ConnectionString = ConnectionString, Enabled = Enabled, Activated = Activated,
                    ServerAddress = ServerAddress, DealerEmail = DealerEmail, DealerName = DealerName, DealerPhone = DealerPhone, DealerSite = DealerSite
                };
                config.UpdateEndpoints(EndPoints);
                config.UpdateMacAddresses(MacAddresses);
                config.UpdateIntegrationId(IntegrationIds);
                return config;
            }
        }
    }
}
