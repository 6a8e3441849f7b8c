/*
 * Keeps a connected recording server's configuration in step with the tenant database. Public Add,
 * Update and Delete calls only wrap an entity as a serialized ConfigItem and write it to an
 * unbounded channel. One background loop, started by the constructor, reads that channel in order,
 * calls the session connection, and records each item's update time in a per-type, per-id map.
 * SendLatestConfig takes the times the server reports and merges them into that map. It then loads
 * the server's storages, schedules, cameras, settings and intercoms, queuing only those missing or
 * newer by at least a second, plus deletes for ids the database no longer yields. SyncSchedules
 * repeats the schedule part against the local map alone.
 */
#nullable enable
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Db.VMS;
using ProtectorNet.Security;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.MultiTenant.Database;
using LinqKit;

namespace ProtectorNet.Cameras.Recording.Services
{

    public class ConfigService
    {
        private readonly ILogger<ConfigService> _logger;
        private readonly PKICrypto _pkiCrypto;
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly WebServerOptions _webServerOptions;
        private readonly IntercomOptions _intercomOptions;

        /// <summary>
        /// The session whose connection receives every queued item and whose Id and TenantId scope
        /// every database query here.
        /// </summary>
        public IRecordingSession Session { get; private set; }


        /// <summary>
        /// Every Add, Update and Delete call writes here, and the single loop in Consumer drains it
        /// in write order. Being unbounded, TryWrite only returns false once the writer is
        /// completed.
        /// </summary>
        private readonly Channel<ConfigItem> _queue = Channel.CreateUnbounded<ConfigItem>();
        /// <summary>
        /// Maps each config type to a map from entity id to the LastUpdated of the last item sent
        /// for it, or to the time the server reported in SendLatestConfig. SyncSchedules compares
        /// against this map, so it has to reflect what the server holds.
        /// </summary>
        private readonly ConcurrentDictionary<ConfigType, ConcurrentDictionary<int, DateTime>> _lastUpdated = new ConcurrentDictionary<ConfigType, ConcurrentDictionary<int, DateTime>>();
        private readonly object _lastUpdatedLock = new object();

        public ConfigService(
            ILogger<ConfigService> logger,
            ITenantDatabaseLocator dbLocator,
            PKICrypto pkiCrypto,
            IRecordingSession session,
            WebServerOptions webServerOptions,
            IntercomOptions intercomOptions
        )
        {
            _logger = logger;
            _dbLocator = dbLocator;
            _pkiCrypto = pkiCrypto;
            _webServerOptions = webServerOptions;
            _intercomOptions = intercomOptions;

            Session = session;


            // Starts the queue reader. The returned task is not awaited, so the constructor
            // returns while the loop keeps running in the background.
            Consumer();
        }

        protected async Task Consumer()
        {
            // The loop runs on the thread pool and ends only once the channel is completed and
            // empty, because WaitToReadAsync then returns false.
            _ = Task.Run(async () =>
            {
                while (await _queue.Reader.WaitToReadAsync())
                {
                    var item = await _queue.Reader.ReadAsync();
                    // Each item's connection call is awaited before the next item is read, so
                    // items reach the server in the order they were queued.
                    try
                    {
                        if (item.Operation == ConfigOperation.Delete)
                            await Session.Connection.DeleteConfig(item.Type, item.ConfigId, item.Id);
                        else
                            await Session.Connection.AddOrUpdateConfig(item.Type, item.ConfigId, item.Contents);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to send {0} config {1} to Recording Server {2}", item.Type, item.Id, Session.Id);
                        continue;
                    }
                    // The map is touched only after the send call returns, so an item still
                    // waiting in the queue does not yet count as present.
                    lock (_lastUpdatedLock)
                    {
                    var configLastUpdated = _lastUpdated.GetOrAdd(item.Type, e => new ConcurrentDictionary<int, DateTime>());
                    if (item.Operation != ConfigOperation.Delete)
                    {
                        // Add and update both store the item's time, and a later item for the same
                        // id overwrites it.
                        configLastUpdated.AddOrUpdate(item.Id, e => item.LastUpdated, (e, f) => item.LastUpdated);
                    }
                    else
                    {
                         // A delete removes the id, and an emptied per-type map is dropped so that
                         // ContainsKey checks treat the type as absent.
                         configLastUpdated.TryRemove(item.Id, out _);
                         if (configLastUpdated.Count == 0)
                            _lastUpdated.TryRemove(item.Type, out _);
                    }
                    }

                }
            });

        }

        /// <summary>
        /// Queues the whole recording server settings as one CameraIntegrator item keyed by the
        /// server id. The payload is built now, so later changes to the entities are not seen.
        /// </summary>
        public bool Update(Guid configId, RecordingServer server, Customer customer, List<string> ignoreCameras)
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Operation = ConfigOperation.Update, Contents = Serialize(server, customer, ignoreCameras), Id = server.Id, LastUpdated = server.LastUpdated, Type = ConfigType.Server });
        }

        public bool Add(Guid configId, LocalCamera camera)
        {
            // camera.LastUpdated is nullable and is read with .Value, so a camera without a time
            // throws InvalidOperationException before anything is queued.
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Operation = ConfigOperation.Add, Contents = Serialize(camera), Id = camera.Id, LastUpdated = camera.LastUpdated.Value, Type = ConfigType.Camera });
        }

        public bool Update(Guid configId, LocalCamera camera)
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Operation = ConfigOperation.Update, Contents = Serialize(camera), Id = camera.Id, LastUpdated = camera.LastUpdated.Value, Type = ConfigType.Camera });
        }

        public bool DeleteCamera(Guid configId, int id)
        {
            // Delete items carry no contents. LastUpdated is set to DateTime.MinValue, which the
            // consumer never reads for deletes.
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Operation = ConfigOperation.Delete, Id = id, LastUpdated = DateTime.MinValue, Type = ConfigType.Camera});
        }

        public bool Add(Guid configId, RecordingSchedule schedule)
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Type = ConfigType.Schedule, Id = schedule.Id, LastUpdated = schedule.LastUpdated, Contents = Serialize(schedule), Operation = ConfigOperation.Add });
        }
        public bool Update(Guid configId, RecordingSchedule schedule)
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Type = ConfigType.Schedule, Id = schedule.Id, LastUpdated = schedule.LastUpdated, Contents = Serialize(schedule), Operation = ConfigOperation.Update });
        }


        public bool DeleteSchedule(Guid configId, int id)
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Type = ConfigType.Schedule, Id = id, LastUpdated = DateTime.MinValue, Operation = ConfigOperation.Delete });
        }

        public bool Add(Guid configId, RecordingStorage storage)
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Type = ConfigType.Storage, Id = storage.Id, LastUpdated = storage.LastUpdated, Contents = Serialize(storage), Operation = ConfigOperation.Add });
        }
        public bool Update(Guid configId, RecordingStorage storage)
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Type = ConfigType.Storage, Id = storage.Id, LastUpdated = storage.LastUpdated, Contents = Serialize(storage), Operation = ConfigOperation.Update });
        }


        public bool DeleteStorage(Guid configId, int id)
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Type = ConfigType.Storage, Id = id, LastUpdated = DateTime.MinValue, Operation = ConfigOperation.Delete });
        }
        public bool Add<T>(Guid configId, T val) where T : IConfigEntry
        {
            // Generic entries supply their own id, config type and update time through
            // IConfigEntry, so this one method covers any such type, intercoms included.
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Operation = ConfigOperation.Add, Id = val.Id, Contents = SerializeEntry(val), Type = val.ConfigType, LastUpdated = val.LastUpdated });
        }
        public bool Update<T>(Guid configId, T val) where T : IConfigEntry
        {
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Operation = ConfigOperation.Update, Id = val.Id, Contents = SerializeEntry(val), Type = val.ConfigType, LastUpdated = val.LastUpdated });
        }
        public bool Delete<T>(Guid configId, T val) where T : IConfigEntry
        {
            // Unlike the typed deletes, this passes the entry's own time, which the consumer
            // ignores for deletes anyway.
            return _queue.Writer.TryWrite(new ConfigItem() { ConfigId = configId, Operation = ConfigOperation.Delete, Id = val.Id, LastUpdated = val.LastUpdated, Type = val.ConfigType });
        }



        protected string Serialize(LocalCamera camera)
        {
            // Missing video sources or profiles only log a warning; the camera is still serialized
            // and sent.
            if (camera.VideoSources == null || camera.VideoSources.Count == 0)
                _logger.LogWarning("Serializing camera '{0}' does not contain any Video Sources.", camera.Name);
            if (camera.Profiles == null || camera.Profiles.Count == 0)
                _logger.LogWarning("Serializing camera '{0}' does not contain any Profiles.", camera.Name);
            // The option objects on each video source, video encoder and audio encoder config are
            // set to null on the elements themselves. The payload therefore carries them as null,
            // and the loaded entities stay changed afterwards.
            var cameraConfiguration = new CameraConfiguration()
            {
                Id = camera.Id,
                Name = camera.Name,
                IpAddress = camera.IpAddress,
                Username = camera.Username,
                Password = camera.Password,
                LastUpdated = camera.LastUpdated.Value,
                SerialNumber = camera.SerialNumber,
                FirmwareVersion = camera.FirmwareVersion,
                VideoSources = camera.VideoSources?.ToList(),
                VideoSourceConfigurations = camera.VideoSourceConfigs?.ToList()?.Select(e => { e.VideoSourceConfigOptions = null; return e; }).ToList(),
                VideoEncoderConfigurations = camera.VideoEncoderConfigs?.ToList()?.Select(e => { e.VideoEncoderOptions = null; return e; }).ToList(),
                AudioEncoderConfigurations = camera.AudioEncoderConfigs?.ToList()?.Select(e => { e.AudioEncoderConfigOptions = null; return e; }).ToList(),
                Analytics = camera.Analytics?.ToList(),
                Profiles = camera.Profiles?.ToList()
            };
            // Dates are written to whole seconds with a literal +00:00 suffix, whatever the
            // DateTime kind: 10:15:30.750 becomes 10:15:30+00:00. Enums are written as names here,
            // while the other payloads keep the default numeric form.
            return JsonConvert.SerializeObject(cameraConfiguration, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" }, new StringEnumConverter() });
        }

        protected string Serialize(RecordingServer server, Customer customer, List<string> ignoredCameras)
        {
            // The warning fires only when discovery uses credentials and no credentials are set.
            if ((server.DiscoveryCredentials == null || server.DiscoveryCredentials.Count == 0) && server.DiscoveryMode == CameraDiscoveryMode.Credentials)
                _logger.LogWarning("Serializing recording server '{0}' does not contain any camera credentials.", server.Name);
            // If the Windows id has no IANA match, ianaTimezone stays null and the payload's
            // Timezone is null.
            if(!TimeZoneInfo.TryConvertWindowsIdToIanaId(server.TimeZone, out string ianaTimezone))
                _logger.LogWarning("Failed to convert Recording Server '{0}' timezone '{1}' to IANA format.", server.Name, server.TimeZone);
            // Unlike the conversion above, this lookup throws TimeZoneNotFoundException for an
            // unknown id, so a bad TimeZone stops serialization before anything is queued.
            var systemTimeZone = TimeZoneInfo.FindSystemTimeZoneById(server.TimeZone);

            // The default address is https with the customer's ServerAddress and the configured
            // web port. A non-empty customer WebAddress replaces it entirely.
            var webAddress = $"https://{customer.ServerAddress}:{_webServerOptions.Port}";
            if (!string.IsNullOrEmpty(customer.WebAddress))
                webAddress = customer.WebAddress;

            // The public key is encoded from the shared PKICrypto on every call, and the server
            // secret goes out as stored.
            var cfgServer = new ServerConfiguration()
            {
                Id = server.Id,
                WebServerAddress = webAddress,
                LastUpdated = server.LastUpdated,
                CameraDiscoveryMode = server.DiscoveryMode,
                CredentialList = server.DiscoveryCredentials?.Select(e => new CameraCredential()
                {
                    Username = e.Username,
                    Password = e.Password
                }).ToList(),
                IgnoredCameras = ignoredCameras,
                ServerSecret = server.Secret,
                ServerPublicKey = _pkiCrypto.EncodePublicKey(),
                EnableServerTimeSync = server.EnableServerTimeSync,
                TimeSyncInterval = server.TimeSyncInterval,
                Timezone = ianaTimezone,
                POSIXTimezone = SystemTimeZoneHelper.GetPOSIXTimezone(systemTimeZone)
            };
            return JsonConvert.SerializeObject(cfgServer, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" } });
        }
        protected string Serialize(RecordingSchedule schedule)
        {
            if (schedule.TimeSpans == null || schedule.TimeSpans.Count == 0)
                _logger.LogWarning("Recording schedule '{0}' does not have any time spans.", schedule.Name);
            return JsonConvert.SerializeObject(schedule, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" } });
        }
        protected string Serialize(RecordingStorage storage)
        {
            return JsonConvert.SerializeObject(storage, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" } });
        }
        private string SerializeEntry<T>(T val) where T : IConfigEntry
        {
            // Intercoms go through their own serializer overload, which takes the base64 SIP
            // password option. Any other entry serializes itself with the session.
            if(val is Intercom intercom)
            {
                // On Windows only, the Device.Timezone value is rewritten through
                // SystemTimeZoneHelper.ToDeviceIanaId before serializing. This changes the
                // intercom's Config dictionary in place.
                if (intercom.Config != null && intercom.Config.TryGetValue("Device.Timezone", out var timezone) && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))            
                        intercom.Config["Device.Timezone"] = SystemTimeZoneHelper.ToDeviceIanaId(timezone, _intercomOptions.UseFixedOffsetTimeZones);

                return intercom.Serialize(Session, _intercomOptions.AkuvoxBase64SIPPassword);
            }
            else
                return val.Serialize(Session);
        }

        /// <summary>
        /// lastUpdated is the server's report of what it holds, per type and id. Every add, update
        /// and delete decision in this method compares against this report, not against the local
        /// map.
        /// </summary>
        public async Task SendLatestConfig(Dictionary<ConfigType, Dictionary<int, DateTime>> lastUpdated)
        {
            // If no database is found for the tenant, nothing is queued and the local map is left
            // unchanged.
            using (var db = await _dbLocator.LocateDatabase(Session.TenantId))
            {
                if (db != null)
                {
                    // One id is shared by every item queued in this pass and passed to the
                    // connection as ConfigId.
                    var sendingGuid = Guid.NewGuid();

                    lock (_lastUpdatedLock)
                    {
                    foreach (var key in lastUpdated.Keys)
                    {
                        // The reported times are written into the local map first, so
                        // SyncSchedules later sees what the server holds. Ids the server does not
                        // report are left in the local map.
                        var updatedLocal = _lastUpdated.GetOrAdd(key, new ConcurrentDictionary<int, DateTime>());
                        foreach (var configItem in lastUpdated[key])
                        {
                            updatedLocal.AddOrUpdate(configItem.Key, configItem.Value, (e, f) => configItem.Value);
                        }
                    }
                    }

                    // Storages are queued before schedules and cameras, so the single consumer
                    // delivers them first.
                    var storages = await db.RecordingStorage.FilterSoftDeleted().Where(e => e.RecordingServerId == Session.Id).ToListAsync();
                    foreach (var storage in storages)
                    {

                        // An id the server does not report is sent as an Add. A reported id is
                        // sent as an Update only when the database time is at least one second
                        // newer.
                        if (!lastUpdated.ContainsKey(ConfigType.Storage) || !lastUpdated[ConfigType.Storage].TryGetValue(storage.Id, out var updated))
                        {
                            this.Add(sendingGuid, storage);
                            _logger.LogInformation("Add Storage {0} to Recording Server {1}", storage.Name, Session.Id);
                        }
                        else
                        {
                            var diff = storage.LastUpdated - updated;
                            // Example: reported 10:00:00.400 and stored 10:00:01.200 differ by 0.8
                            // s, so nothing is sent; stored 10:00:01.500 differs by 1.1 s and is
                            // updated. A stored time older than the report gives a negative diff
                            // and is not resent. The one-second margin matches the whole-second
                            // dates written in the payloads.
                            if (diff >= TimeSpan.FromSeconds(1))
                            {
                                this.Update(sendingGuid, storage);
                                _logger.LogInformation("Updating Storage {0} for Recording Server {1}", storage.Name, Session.Id);
                            }
                        }
                    }

                    // Loads every non-deleted camera of this server with the related data
                    // Serialize reads, child cameras included. Profiles with DeletedOn set are
                    // filtered out in the first Profiles include.
                    var cameras = await db.LocalCameras.FilterSoftDeleted().Include(e => e.VideoSources).Include(e => e.VideoSourceConfigs).Include(e => e.VideoEncoderConfigs).Include(e => e.AudioEncoderConfigs).Include(e => e.Analytics).ThenInclude(e => e.CellMotion).ThenInclude(e => e.Rules).Include(e => e.Profiles.Where(e => !e.DeletedOn.HasValue)).ThenInclude(e => e.PTZPresets).Include(e => e.Profiles).ThenInclude(e => e.MotionRules).Where(e => e.CameraIntegratorId == Session.Id).ToListAsync();

                    // Schedule ids come from the non-deleted profiles of all loaded cameras,
                    // children included. Repeats do no harm, because the list is only used for
                    // Contains checks.
                    var scheduleIds = cameras.SelectMany(e => e.Profiles.Where(f => !f.DeletedOn.HasValue)).Select(e => e.ScheduleId).ToList();

                    //retrieve schedules by their profile ids
                    var schedules = await db.RecordingSchedules.FilterSoftDeleted().Include(e => e.TimeSpans).Where(e => scheduleIds.Contains(e.Id)).ToListAsync();
                    // Schedules use the same add-or-update rule as storages, and they are queued
                    // before the cameras whose profiles use them.
                    foreach (var schedule in schedules)
                    {
                        if (!lastUpdated.ContainsKey(ConfigType.Schedule) || !lastUpdated[ConfigType.Schedule].TryGetValue(schedule.Id, out var updated))
                        {
                            this.Add(sendingGuid, schedule);
                            _logger.LogInformation("Add Schedule {0} to Recording Server {1}", schedule.Name, Session.Id);

                        }
                        else
                        {
                            var diff = schedule.LastUpdated - updated;
                            if (diff >= TimeSpan.FromSeconds(1))
                            {
                                this.Update(sendingGuid, schedule);
                                _logger.LogInformation("Updating schedule {0} for recording server {1}", schedule.Name, Session.Id);
                            }
                        }
                    }

                    foreach (var camera in cameras)
                    {
                        // Child cameras are not sent on their own. Each parent takes in its
                        // children through Merge before it is compared and queued.
                        if (camera.ParentCameraId != null)
                            continue;

                        cameras.Where(e => e.ParentCameraId == camera.Id).ForEach(camera.Merge);

                        if (!lastUpdated.ContainsKey(ConfigType.Camera) || !lastUpdated[ConfigType.Camera].TryGetValue(camera.Id, out var updated))
                        {
                            this.Add(sendingGuid, camera);
                            _logger.LogInformation("Send Camera {0} to Recording Server {1}", camera.Name, Session.Id);
                        }
                        else
                        {
                            var diff = camera.LastUpdated - updated;
                            if (diff >= TimeSpan.FromSeconds(1))
                            {
                                this.Update(sendingGuid, camera);
                                _logger.LogInformation("Update Camera {0} for Recording Server {1}", camera.Name, Session.Id);
                            }
                        }
                    }

                    if (lastUpdated.ContainsKey(ConfigType.Camera))
                    {
                        // Any reported camera id that is not among the loaded cameras gets a
                        // delete. Children count as loaded, so their ids are never deleted here.
                        foreach (var missingCamera in lastUpdated[ConfigType.Camera].Keys)
                        {
                            if (cameras.Any(e => e.Id == missingCamera))
                                continue;
                            DeleteCamera(sendingGuid, missingCamera);
                        }
                    }


                    var recordingServer = await db.RecordingServers.FilterSoftDeleted().Include(e => e.DiscoveryCredentials).Include(e => e.Partition).FirstOrDefaultAsync(e => e.Id == Session.Id);

                    // Only the first reported CameraIntegrator entry is used. If that type is
                    // present but empty, FirstOrDefault yields a default pair whose Value is
                    // DateTime.MinValue, so the settings are sent.
                    DateTime? latestConfigLocal = lastUpdated.ContainsKey(ConfigType.Server) ? lastUpdated[ConfigType.Server].FirstOrDefault().Value : null;
                    // If no server row is found, nothing is sent. Otherwise the settings go when
                    // no time was reported or the row is at least one second newer.
                    if (recordingServer != null && (!latestConfigLocal.HasValue || (recordingServer.LastUpdated - latestConfigLocal.Value) >= TimeSpan.FromSeconds(1)))
                    {
                        // Serial numbers of non-deleted cameras of this server with HardDelete set
                        // are sent as the ignore list.
                        var ignoredCameras = await db.LocalCameras.FilterSoftDeleted().Where(e => e.HardDelete && e.CameraIntegratorId == Session.Id).Select(e => e.SerialNumber).ToListAsync();
                        var customer = await db.Customers.Where(e => e.Id == recordingServer.Partition.CustomerId).FirstOrDefaultAsync();
                        this.Update(sendingGuid, recordingServer, customer, ignoredCameras);
                        _logger.LogInformation("Update Server Config for Recording Server {0}", Session.Id);
                    }

                    // Intercoms are matched through their integration's recording server and go
                    // through the generic Add and Update overloads.
                    var intercoms = await db.Intercoms.FilterSoftDeleted().Include(e => e.Integration).Include(e => e.Apartments).Where(e => e.Integration.RecordingServerId == Session.Id).ToListAsync();
                    foreach (var intercom in intercoms)
                    {
                        if (!lastUpdated.ContainsKey(ConfigType.Intercom) || !lastUpdated[ConfigType.Intercom].TryGetValue(intercom.Id, out var updated))
                        {
                            this.Add(sendingGuid, intercom);
                            _logger.LogInformation("Add Intercom {0} to Recording Server {1}", intercom.Name, Session.Id);
                        }
                        else
                        {
                            var diff = intercom.LastUpdated - updated;
                            if (diff >= TimeSpan.FromSeconds(1))
                            {
                                this.Update(sendingGuid, intercom);
                                _logger.LogInformation("Updating Intercom {0} for Recording Server {1}", intercom.Name, Session.Id);
                            }
                        }
                    }

                    // Schedule deletes are queued last, for reported ids that no loaded profile
                    // references.
                    if (lastUpdated.ContainsKey(ConfigType.Schedule))
                    {
                        foreach (var missingSchedule in lastUpdated[ConfigType.Schedule].Keys)
                        {
                            if (scheduleIds.Contains(missingSchedule))
                                continue;
                            DeleteSchedule(sendingGuid, missingSchedule);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Syncs schedules for camera profiles
        /// </summary>
        public async Task SyncSchedules()
        {
            using (var db = await _dbLocator.LocateDatabase(Session.TenantId))
            {
                if (db != null)
                {
                    var sendingGuid = Guid.NewGuid();

                    //retrieve schedules by their profile ids
                    var schedules = await db.LocalCameras.Include(e => e.Profiles.Where(e => e.DeletedOn == null)).ThenInclude(e => e.Schedule).ThenInclude(e => e.TimeSpans).FilterSoftDeleted().Where(e => e.CameraIntegratorId == Session.Id).SelectMany(e => e.Profiles).FilterSoftDeleted().Where(e => e.ScheduleId != null).Select(e => e.Schedule).Distinct().ToListAsync();
                    // The schedules come from this server's non-deleted cameras, through
                    // non-deleted profiles that have a schedule. Distinct removes schedules shared
                    // by several profiles.
                    foreach (var schedule in schedules)
                    {
                        // This compares against the local map rather than a report, so it depends
                        // on SendLatestConfig and the consumer having filled the map. With an
                        // empty map, every schedule becomes an Add.
                        if (!_lastUpdated.TryGetValue(ConfigType.Schedule, out var scheduleLastUpdated) || !scheduleLastUpdated.TryGetValue(schedule.Id, out var updated))
                        {
                            this.Add(sendingGuid, schedule);
                            _logger.LogInformation("Add Schedule {0} to Recording Server {1}", schedule.Name, Session.Id);
                        }
                        else
                        {
                            var diff = schedule.LastUpdated - updated;
                            if (diff >= TimeSpan.FromSeconds(1))
                            {
                                this.Update(sendingGuid, schedule);
                                _logger.LogInformation("Updating schedule {0} for recording server {1}", schedule.Name, Session.Id);
                            }
                        }
                    }
                    // Any schedule id in the local map that is missing from the loaded list gets a
                    // delete. Once that delete is sent, the consumer removes the id from the map.
                    if (_lastUpdated.TryGetValue(ConfigType.Schedule, out var scheduleIds))
                    {
                        foreach (var missingSchedule in scheduleIds.Keys)
                        {
                            if (schedules.Any(e => e.Id == missingSchedule))
                                continue;
                            DeleteSchedule(sendingGuid, missingSchedule);
                        }
                    }
                }
            }
        }
    }
}
