/*
 * Imports and refreshes the terminals that one integrator reports. SynchronizeDevicesAsync fetches
 * the device-type catalogue and the device list. It adds unknown devices to the tenant context,
 * with capability flags taken from their type, and updates the name and sync stamps on known ones.
 * It then flags every associated device not seen in this run. The data-contract classes below
 * describe the device-type response.
 */
using ProtectorNet.Biometrics.Abstract;

using ProtectorNet.Biometrics.Abstract.Factories;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Models;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;
using static ProtectorNet.Biometrics.Suprema.Server.SupremaApiClient;
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ProtectorNet.Biometrics.Suprema
{
    public class SupremaSyncronizer : IBiometricSynchronizer
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ITimeProvider _timeProvider;
        private readonly ILogger _log;
        private readonly IBiometricApiClientFactory _apiFactory;

       
        public SupremaSyncronizer(ILogger<SupremaSyncronizer> log, ITenantDatabaseLocator dbLocator, ITimeProvider timerProvider, IBiometricApiClientFactory apiFactory)
        {
            _log = log;
            _dbLocator = dbLocator;
            _timeProvider = timerProvider;
            _apiFactory = apiFactory;
        }

        public async Task<SyncronizerResult> SynchronizeDevicesAsync(Guid tenantId, IBiometricIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            // Each run gets a new id; stamping it on every device seen lets the final loop pick
            // out associated devices absent from this response.
            var syncId = Guid.NewGuid().ToString();

            _log.LogDebug("Attempting to synchronize device {0} of type {1}", integrator.Name, integrator.IntegratorType);

            try
            {
                using var db = await _dbLocator.LocateDatabase(tenantId);

                var client = _apiFactory.Create(integrator);
                // Types are fetched first because each new device record takes its model,
                // description and capability flags from its matching type.
                var deviceTypes = await client.ApiCall<DeviceTypeResponse>("/api/device_types", HttpMethod.Get, tenantId, integrator);
                var devices = await client.ApiCall<DeviceResponse>("/api/devices", HttpMethod.Get, tenantId, integrator);

                if (devices != null && devices.DeviceCollection != null && devices.DeviceCollection.Devices != null)
                {
                    foreach (var device in devices.DeviceCollection.Devices)
                    {
                        // Matching compares the stored integer DeviceId, as text, with the API's
                        // string id, so 541 matches "541"; the type lookup compares type ids as
                        // text the same way.
                        var matchedDevice = integrator.AssociatedDevices.Where(d => d.DeviceId.ToString() == device.Id).FirstOrDefault();
                        var deviceType = deviceTypes.DeviceTypeCollection.Devices.Where(t => t.Id == device.DeviceType.Id.ToString()).FirstOrDefault();
                        if (matchedDevice == null)
                        {

                            // Flags are combined with bitwise OR, starting from None; a type that
                            // supports fingerprint and card yields Fingerprint | Card.
                            var type = BiometricDeviceType.None;

                            if (deviceType.SupportFingerPrint) type |= BiometricDeviceType.Fingerprint;
                            if (deviceType.SupportFace) type |= BiometricDeviceType.FaceRecognition;
                            if (deviceType.SupportCard) type |= BiometricDeviceType.CardReader;
                            if (deviceType.SupportKeyPad) type |= BiometricDeviceType.Keypad;

                            // The new record is only added to the context here; it is tied to the
                            // integrator through the navigation property, and its DeviceId is
                            // parsed from the API's string id.
                            db.BiometricDevices.Add(new BiometricDevice
                            {
                                Name = device.Name,
                                BiometricIntegrator = integrator as BiometricIntegrator,
                                LastSynced = _timeProvider.UtcNow(),
                                SyncFailed = false,
                                LastSyncId = syncId,
                                DeviceId = int.Parse(device.Id),
                                Description = deviceType.Description,
                                CreatedOn = _timeProvider.UtcNow(),
                                Manufacturer = "Suprema",
                                Model = deviceType.Name,
                                FirmwareVersion = device.DeviceVersion.Firmware,
                                BiometricDeviceType =  type
                            });
                        }
                        else //exists in db
                        {
                            // LastUpdated moves only when the name actually changes, whereas
                            // LastSynced and LastSyncId move on every run.
                            if (matchedDevice.Name != device.Name)
                                matchedDevice.LastUpdated = _timeProvider.UtcNow();

                            matchedDevice.Name = device.Name;
                            matchedDevice.LastSynced = _timeProvider.UtcNow();
                            matchedDevice.SyncFailed = false;
                            matchedDevice.LastSyncId = syncId;
                        }
                    }
                }


                //mark the un-synced devices as sync failed (maybe they've been removed)
                foreach (var device in integrator.AssociatedDevices)
                    if (device.LastSyncId != syncId)
                        device.SyncFailed = true;

                // By now every associated device without this run's id has been flagged
                // SyncFailed; new records carry the id, so they are never flagged, and the
                // returned SyncId lets callers match records to this run.
                return new SyncronizerResult() { Integrator = integrator, SyncId = syncId };
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
    }

    /// <summary>
    /// Top-level wrapper of the device-type response; the types sit under
    /// DeviceTypeCollection.rows.
    /// </summary>
    [DataContract]
    public class DeviceTypeResponse
    {
        [DataMember(Name = "DeviceTypeCollection")]
        public DeviceTypeCollection DeviceTypeCollection { get; set; }
    }

    [DataContract]
    public class DeviceTypeCollection
    {
        /// <summary>
        /// The API's rows array maps to Devices, and each entry is one device type, not one device.
        /// </summary>
        [DataMember(Name = "rows")]
        public DeviceType[] Devices { get; set; }
    }

    [DataContract]
    public class DeviceType
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "description")]

        public string Description { get; set; }
        /// <summary>
        /// The four capability flags carry System.Text.Json names as well as DataMember names; a
        /// flag absent from the JSON leaves the bool false, so the type adds no capability for it.
        /// </summary>
        [JsonPropertyName("keypad")]
        [DataMember(Name = "keypad")]
        public bool SupportKeyPad { get; set; }
        [JsonPropertyName("card")]
        [DataMember(Name = "card")]
        public bool SupportCard { get; set; }
        [JsonPropertyName("fingerprint")]
        [DataMember(Name = "fingerprint")]
        public bool SupportFingerPrint { get; set; }
        [JsonPropertyName("face")]
        [DataMember(Name = "face")]
        public bool SupportFace { get; set; }
    }
}
