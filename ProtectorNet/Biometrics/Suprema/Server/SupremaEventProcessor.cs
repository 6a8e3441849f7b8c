/*
 * Turns device status messages from the device server into connection states held by the status
 * tracker, and builds and dispatches notifications. Each message updates a child entry for its
 * device under a per-integrator entry, which is created on first use. A notification is built from
 * a context that the caller may adjust, then finalized and processed for the tenant.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Biometrics.Suprema.DTOs.Events;
using ProtectorNet.Biometrics.Common.Status;
using ProtectorNet.Notifications;
using ProtectorNet.NCE;
using ProtectorNet.DateHelpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.Biometrics.Suprema.Server
{
    public class SupremaEventProcessor : IDisposable
    {
        private readonly ILogger<SupremaEventProcessor> _logger;
        private readonly INotificationProcessor _notificationProcessor;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly ITimeProvider _timeProvider;
        private readonly IStatusTracker _statusTracker;
        private readonly IDeviceFeatureCache _featureCache;
        private readonly IServiceProvider _serviceProvider;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IServiceScope _scope;

        public SupremaEventProcessor(
            IServiceScopeFactory serviceScopeFactory,
            ILogger<SupremaEventProcessor> logger,
            INotificationProcessor notificationProcessor,
            ITenantDatabaseLocator databaseLocator,
            ITimeProvider timeProvider,
            IStatusTracker statusTracker, IDeviceFeatureCache deviceFeatureCache)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
            _notificationProcessor = notificationProcessor;
            _databaseLocator = databaseLocator;
            _timeProvider = timeProvider;
            _statusTracker = statusTracker;
            _featureCache = deviceFeatureCache;
            // The scope is created once and its provider is kept, so scoped services that
            // CreateEvent resolves later are the same instances for the whole life of this object.
            _scope = serviceScopeFactory.CreateScope();
            _serviceProvider = _scope.ServiceProvider;
        }

        public void Dispose()
        {
            _scope.Dispose();
        }




        /// <summary>
        /// Looks up the integrator's partition, then updates the status and notifies. Any failure, including bad JSON or a
        /// device id that int.Parse rejects, is logged and swallowed, so the caller never sees an
        /// exception. A message without a device is ignored.
        /// </summary>
        public async Task HandleMessage(Guid tenantId, int integratorId, string json)
        {
            try
            {
                var parsed = JsonConvert.DeserializeObject<DeviceMessage>(json);
                if (parsed != null && parsed.Device!=null)
                {
                    
                    // The integrator's partition, whose subscribers see its status.
                    int partitionId;
                    using (var db = await _databaseLocator.LocateDatabase(tenantId))
                        partitionId = await db.BiometricIntegrators.Where(i => i.Id == integratorId).Select(i => i.PartitionId).FirstOrDefaultAsync();
                    // The factory runs only when the tracker has no entry for this tenant and
                    // integrator, so later messages reuse the same entry and its device children.
                    var status = _statusTracker.GetOrAdd(tenantId,StatusEntityCategory.BiometricIntegrator,integratorId,
                        _=>new BiometricIntegratorStatusEntity(tenantId,integratorId,partitionId,integratorId.ToString(),BiometricIntegratorType.Suprema.ToString(),_timeProvider,_featureCache));
                    var deviceStatus = status.GetOrAddChild(_statusTracker,StatusEntityCategory.BiometricReader,int.Parse(parsed.Device.Id),null);
                    
                    // Online, Offline and SyncError keep their names, and every other status is Unknown.
                    if (parsed.Device.Status == DeviceStatus.Online)
                    {
                        deviceStatus.UpdateState("Connection",BiometricReaderConnectionStatus.Online);
                    }else if (parsed.Device.Status == DeviceStatus.Offline)
                    {
                        deviceStatus.UpdateState("Connection",BiometricReaderConnectionStatus.Offline);
                    }else if (parsed.Device.Status == DeviceStatus.SyncError)
                    {
                        deviceStatus.UpdateState("Connection",BiometricReaderConnectionStatus.SyncError);
                    }
                    else
                    {
                        deviceStatus.UpdateState("Connection",BiometricReaderConnectionStatus.Unknown);
                    }
                    // ... and the same state as a notification of the device.
                    await CreateEvent(tenantId, StateIds.SUPREMA_DEVICE_STATE, parsed.Device.Status switch
                    {
                        DeviceStatus.Online => StateValues.BIOMETRIC_DEVICE_CONNECTED,
                        DeviceStatus.Offline => StateValues.BIOMETRIC_DEVICE_UNCONNECTED,
                        DeviceStatus.SyncError => StateValues.BIOMETRIC_DEVICE_SYNCERROR,
                        _ => StateValues.BIOMETRIC_DEVICE_UNKNOWN,
                    });
 
                }
 
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while processing the SupremaEventProcessor  device status message.");
            }
        }

        /// <summary>
        /// The callback runs before Finalize, so anything it sets on the context becomes part of
        /// the notification that is processed and returned. The processor is resolved from the kept
        /// scope, not taken from the injected field.
        /// </summary>
        public async Task<IProcessableNotification> CreateEvent(
            Guid tenantId,
            string stateId,
            string? stateVal,
            Action<CreateNotificationContext>? func = null)
        {
            var context = new CreateNotificationContext(1, 1, DateTime.UtcNow, _timeProvider.Now(), stateId)
                .WithStateVal(stateVal);

            func?.Invoke(context);

            var processor = _serviceProvider.GetRequiredService<INotificationProcessor>();
            var notification = context.Finalize();

            await processor.Process(tenantId, notification);

            return notification;
        }
    }
}
