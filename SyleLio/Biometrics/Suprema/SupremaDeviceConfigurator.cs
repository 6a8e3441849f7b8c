/*
 * Drives the vendor's device web API for terminals stored in a tenant database. The per-device
 * methods load the local record with its integrator, treat soft-deleted rows as missing, and build
 * a client from that integrator. They then GET or PUT api/devices/{DeviceId} using the vendor-side
 * id rather than the local key. InitializeConfigurationAsync and ConfigureSingleDeviceAsync send
 * the same fixed Wiegand and trigger-action settings. Reconnect, factory reset and the status list
 * need only an integrator and a vendor id. Errors are rethrown, except in FactoryReset,
 * which returns false.
 */
using System.Collections.Generic;
using System.Numerics;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Factories;
using ProtectorNet.Biometrics.Abstract.Models;
using ProtectorNet.Biometrics.Common;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text.Json;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore.Infrastructure;
using static System.Net.WebRequestMethods;
using BiometricDeviceMapper = ProtectorNet.Biometrics.Abstract.BiometricDeviceMapper;
using static ProtectorNet.Biometrics.Suprema.Server.SupremaApiClient;
using ProtectorNet.Biometrics.Suprema.Server;
using SkiaSharp;

namespace ProtectorNet.Biometrics.Suprema
{
    /// <summary>
    /// Specialises the shared configurator base: the base receives all the services, and this class
    /// keeps its own references to the ones its overrides call.
    /// </summary>
    public class SupremaDeviceConfigurator : BiometricDeviceConfiguratorBase
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IBiometricApiClientFactory _apiFactory;
        private readonly IStatusTracker _statusTracker;
        private readonly IDeviceFeatureCache _featureCache;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly ITimeProvider _timeProvider;

        public SupremaDeviceConfigurator(
            ITenantDatabaseLocator dbLocator,
            IBiometricApiClientFactory factory,
            ICacheManager cacheManager,
            IHubContext<NotificationHub> noticationHub,
            IStatusTracker statusTracker,
            ITimeProvider timeProvider,
            IDeviceFeatureCache featureCache,
            IServiceScopeFactory scopeFactory,
            ILogger<BiometricDeviceConfiguratorBase> logger) : base(scopeFactory, noticationHub, cacheManager, statusTracker, timeProvider, featureCache, dbLocator, logger)
        {
            _dbLocator = dbLocator;
            _apiFactory = factory;
            _statusTracker = statusTracker;
            _timeProvider = timeProvider;
            _featureCache = featureCache;
            _scopeFactory = scopeFactory;
        }
        public override async Task<BiometricDeviceConfig> GetConfigurationAsync(Guid tenantId, int id) //get device config from api
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            // The integrator is loaded with the device because both the client factory and every
            // ApiCall need it.
            var device = await db.BiometricDevices.Where(b => b.Id == id).Include(b => b.BiometricIntegrator).FilterSoftDeleted().FirstOrDefaultAsync();
            // A missing device or integrator throws here, whereas the update and initialize
            // methods return false for the same case.
            if (device == null || device.BiometricIntegrator == null)
                throw new InvalidOperationException($"Biometric device {id} was not found.");

            try
            {
                var client = _apiFactory.Create(device.BiometricIntegrator);

                // Addresses the terminal by its vendor-side DeviceId, not by the local id passed
                // in; the raw JSON string is parsed untyped before mapping.
                var configResult = await client.ApiCall<string>($"api/devices/{device.DeviceId}", HttpMethod.Get, tenantId, device.BiometricIntegrator);
                var result = BiometricDeviceMapper.MapFromJson(JsonConvert.DeserializeObject(configResult));
                // The mapper sees only the vendor JSON, so the local record id and integrator id
                // are set afterwards, letting a caller send the config back through
                // UpdateConfigurationAsync.
                result.Id = id;
                result.IntegrationId = device.BiometricIntegratorId;
                return result;

            }
            catch (Exception ex)
            {
                var err = ex.Message;

                throw;
            }
        }
        public override async Task<bool> UpdateConfigurationAsync(Guid tenantId, int id, BiometricDeviceConfig deviceConfig) //update device config to api
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            var device = await db.BiometricDevices.Where(b => b.Id == id).Include(b => b.BiometricIntegrator).FilterSoftDeleted().FirstOrDefaultAsync();
            // false means only that the local record is missing; API failures surface as
            // exceptions, so true means the PUT completed without throwing, and its response body
            // is not inspected.
            if (device == null || device.BiometricIntegrator == null)
                return false;

            try
            {
                var client = _apiFactory.Create(device.BiometricIntegrator);

                var stringConfig = BiometricDeviceMapper.ToDeviceJson(deviceConfig);
                var result = await client.ApiCall<string>($"api/devices/{device.DeviceId}", HttpMethod.Put, tenantId, device.BiometricIntegrator, stringConfig);

            }
            catch (Exception ex)
            {
                var err = ex.Message;

                throw;
            }
            return true;
        }
        public override async Task<bool> InitializeConfigurationAsync(Guid tenantId, int id, BiometricDeviceConfig deviceConfig) //update device config to api
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            var device = await db.BiometricDevices.Where(b => b.Id == id).Include(b => b.BiometricIntegrator).FilterSoftDeleted().FirstOrDefaultAsync();
            if (device == null || device.BiometricIntegrator == null)
                return false;
            // Starts from an empty config, so only the name, the id and the two setting blocks
            // below are sent; any other settings in deviceConfig are ignored.
            var request = new BiometricDeviceConfig();
            request.Name = deviceConfig.Name;
            // The body takes Name and DeviceId from deviceConfig, while the URL uses the stored
            // record's DeviceId, so callers should pass matching values.
            request.DeviceId = deviceConfig.DeviceId;
            request.Settings = new Dictionary<string, object>();

            // Values go as strings inside an anonymous object that ToDeviceJson serialises;
            // wiegand_in_out is "2" only when the stored Model equals the one model name tested,
            // otherwise it is "1".
            request.Settings["Wiegand"] = new
            {
                wiegand_in_out = device.Model == "BioStation 3" ? "2" : "1",
                format_id = new { id = "0" },
                out_pulse_width = "40",
                out_pulse_interval = "1000",
                wiegand_output_info = "1",
                enable_bypass_mode = "true"
            };

            // A one-element trigger list whose input_device_id and output_device_id both point at
            // this same terminal; DeviceId is cast to int for both.
            request.Settings["trigger_actions"] = new[]
            {
                new
                {
                    index = "0",
                    input_device_id = new
                    {
                        id = (int)device.DeviceId,
                        input = new { image = "" },
                        event_filter = new { rows = "", total = "0" },
                        voip = new { settings = new { mode = "0", exit_button = "0" } }
                    },
                    input_type = "0",
                    input_port = "0",
                    input_switch = "0",
                    input_duration = "1",
                    input_schedule_id = new { id = "1" },
                    output_device_id = new { id = (int)device.DeviceId },
                    output_function_mask = "64",
                    output_type = "0",
                    ignore_signal_time = "0"
                }
            };

            try
            {
                var client = _apiFactory.Create(device.BiometricIntegrator);

                var stringConfig = BiometricDeviceMapper.ToDeviceJson(request);
                // Same PUT as UpdateConfigurationAsync; the settings above must stay identical to
                // those in ConfigureSingleDeviceAsync, which builds this payload from parameters.
                var result = await client.ApiCall<string>($"api/devices/{device.DeviceId}", HttpMethod.Put, tenantId, device.BiometricIntegrator, stringConfig);

            }
            catch (Exception ex)
            {
                var err = ex.Message;

                throw;
            }
            return true;
        }

        /// <summary>
        /// Needs no local record: the integrator and the vendor device id are enough to reach the
        /// terminal.
        /// </summary>
        public override async Task ReConnectDeviceAsync(Guid tenantId, string deviceId, IBiometricIntegrator integrator)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            try
            {
                var client = _apiFactory.Create(integrator);
                // Disconnect must finish before connect is sent; if disconnect throws, connect is
                // never attempted and the exception reaches the caller.
                await client.ApiCall<string>("api/devices/" + deviceId + "/disconnect", HttpMethod.Post, tenantId, integrator);
                await client.ApiCall<string>("api/devices/" + deviceId + "/connect", HttpMethod.Post, tenantId, integrator);
                return;
            }
            catch (Exception ex)
            {
                var err = ex.Message;
                throw;
            }
        }

        public override async Task<bool> FactoryReset(Guid tenantId, string deviceId, IBiometricIntegrator integrator)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            // In this verbatim interpolated string, doubled braces and doubled quotes become
            // literal ones. The result is a JSON body whose DeviceCollection lists exactly one row
            // with this device id and total 1, plus isResetWithoutNetwork set to true.
            string requestBody = $@"
                {{
                    ""DeviceCollection"": {{
                    ""total"": 1,
                    ""rows"": [
                 {{
                    ""id"": ""{deviceId}""
                 }}
                ]}}, ""isResetWithoutNetwork"": true}}";

            try
            {
                var client = _apiFactory.Create(integrator);
                // One POST to the collection endpoint resets the terminal named in the body; the
                // URL itself carries no device id.
                var result = await client.ApiCall<string>("api/devices/factory_reset", HttpMethod.Post, tenantId, integrator, requestBody);

                return true;
            }
            catch (Exception ex)
            {
                var err = ex.Message;
                // Unlike the other calls, any failure here is swallowed and reported only as
                // false.
                return false;
            }
        }

        /// <summary>
        /// Builds the same payload as InitializeConfigurationAsync from the given values, without a
        /// database lookup. deviceId is the vendor-side id, used both in the URL and as the
        /// trigger's input and output ids. deviceModel alone picks wiegand_in_out, and any
        /// exception is rethrown.
        /// </summary>
        protected override async Task ConfigureSingleDeviceAsync(
            Guid tenantId,
            int deviceId,
            string deviceName,
            string deviceModel,
            IBiometricIntegrator integrator)
        {
            var request = new BiometricDeviceConfig();
            request.Name = deviceName;
            // The int id goes into the body as a string, so 541 becomes "541", while the trigger
            // ids below stay numeric.
            request.DeviceId = deviceId.ToString();
            request.Settings = new Dictionary<string, object>();

            request.Settings["Wiegand"] = new
            {
                wiegand_in_out = deviceModel == "BioStation 3" ? "2" : "1",
                format_id = new { id = "0" },
                out_pulse_width = "40",
                out_pulse_interval = "1000",
                wiegand_output_info = "1",
                enable_bypass_mode = "true"
            };

            request.Settings["trigger_actions"] = new[]
            {
        new
        {
            index = "0",
            input_device_id = new
            {
                id = deviceId,
                input = new { image = "" },
                event_filter = new { rows = "", total = "0" },
                voip = new { settings = new { mode = "0", exit_button = "0" } }
            },
            input_type = "0",
            input_port = "0",
            input_switch = "0",
            input_duration = "1",
            input_schedule_id = new { id = "1" },
            output_device_id = new { id = deviceId },
            output_function_mask = "64",
            output_type = "0",
            ignore_signal_time = "0"
        }
            };

            try
            {
                var client = _apiFactory.Create(integrator);
                var stringConfig = BiometricDeviceMapper.ToDeviceJson(request);
                var result = await client.ApiCall<string>(
                    $"api/devices/{deviceId}",
                    HttpMethod.Put,
                    tenantId,
                    integrator,
                    stringConfig);
            }
            catch (Exception ex)
            {
                var err = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// A single GET of the integrator's whole device list yields the status of every terminal
        /// it reports, whether or not that terminal is stored locally.
        /// </summary>
        public override async Task<List<DeviceStatusResponse>> GetAllDeviceStatusAsync(Guid tenantId, IBiometricIntegrator integrator)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            try
            {
                var client = _apiFactory.Create(integrator);

                DeviceResponse result = await client.ApiCall<DeviceResponse>("api/devices", HttpMethod.Get, tenantId, integrator);
                // The null-conditional chain returns null, not an empty list, when the response
                // has no DeviceCollection or no rows; each entry keeps the vendor id and status as
                // reported.
                return result.DeviceCollection?.Devices?.Select(d => new DeviceStatusResponse()
                {
                    DeviceId = d.Id,
                    Status = d.Status
                }).ToList();
            }
            catch (Exception ex)
            {
                var err = ex.Message;
                // Any failure is rethrown, so callers can tell an unreachable integrator from one
                // with no terminals.
                throw;
            }
        }
    }
}
