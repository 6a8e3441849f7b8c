/*
 * Lets the cloud hub push an account number or a licence key into a tenant's database. StartAsync
 * registers two hub handlers, and each returns a MethodResult so the hub learns the outcome of the
 * call. Both handlers find the tenant's database and take its first customer record. If either is
 * missing, they stop with a specific result code. A licence update also needs an account number
 * that is already set, so SetAccountNumber must have reached a tenant before any licence can be
 * applied.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing;
using ProtectorNet.Obsidian.API.SignalR;
using System;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Obsidian.API;
using ProtectorNet.MultiTenant.Database;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Obsidian.Features
{
    public class OnlineLicensing : IObsidianFeature
    {
        private readonly ILogger<OnlineLicensing> _logger;
        private readonly ILicenseManager _licenseManager;
        private readonly ITenantDatabaseLocator _dbLocator;
        private ObsidianSignalRClientV2 _signalRClient;

        public VendorFeatureFlags? FeatureFlag => null;

        public string Name => "Licensing";

        public OnlineLicensing(ILogger<OnlineLicensing> logger, ILicenseManager licenseManager, ITenantDatabaseLocator dbLocator)
        {
            _logger = logger;
            _licenseManager = licenseManager;
            _dbLocator = dbLocator;
        }

        public Task StartAsync(ObsidianSignalRClientV2 signalRClient, CancellationToken ct)
        {
            _signalRClient = signalRClient;

            // Each handler's MethodResult is sent back to the hub as the result of that
            // invocation.
            _signalRClient.Connection.On<UpdateLicense, MethodResult>("UpdateLicense", async e => await UpdateLicense(e));
            _signalRClient.Connection.On<SetAccountNumberRequest, MethodResult>("SetAccountNumber", async e => await SetAccountNumber(e));

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        public Task OnAuthorized() => Task.CompletedTask;

        public Task OnDisconnection() => Task.CompletedTask;

        private async Task<MethodResult> SetAccountNumber(SetAccountNumberRequest request)
        {
            _logger.LogInformation("Updating account number of tenant {tenantId} to {accountNumber}", request.TenantId, request.AccountNumber);
            // The using declaration disposes the context when the method returns, after
            // SaveChangesAsync has run.
            using var db = await _dbLocator.LocateDatabase(request.TenantId);

            if (db == null)
            {
                _logger.LogError("SetAccountNumber called with invalid tenant {tenantId}", request.TenantId);
                return MethodResult.TenantNotFound;
            }
            // Only the first customer row is read; a tenant without one hasn't completed Initial
            // Config.
            var customer = await db.Customers.FirstOrDefaultAsync();
            if (customer == null)
            {
                _logger.LogError("SetAccountNumber called on tenant {tenantId} that hasn't performed Initial Config", request.TenantId);
                return MethodResult.CustomerNotFound;
            }
            // An existing number is overwritten, not refused; the warning logs both the old and
            // the new value.
            if (!String.IsNullOrEmpty(customer.AccountNumber))
                _logger.LogWarning("Overwriting the existing account number of tenant {tenantId} from {customer.AccountNumber} to {accountNumber}", request.TenantId, customer.AccountNumber, request.AccountNumber);

            // The value is converted with ToString before it is stored. An exception here or in
            // SaveChangesAsync is not caught inside this method.
            customer.AccountNumber = request.AccountNumber.ToString();
            await db.SaveChangesAsync();
            return MethodResult.Success;
        }

        private async Task<MethodResult> UpdateLicense(UpdateLicense request)
        {
            _logger.LogInformation("Updating {licenseType} license of tenant {tenantId}", request.LicenseType, request.TenantId);
            using var db = await _dbLocator.LocateDatabase(request.TenantId);

            if (db == null)
            {
                _logger.LogError("UpdateLicense called with invalid tenant {tenantId}", request.TenantId);
                return MethodResult.TenantNotFound;
            }
            var customer = await db.Customers.FirstOrDefaultAsync();
            if (customer == null)
            {
                _logger.LogError("UpdateLicense called on tenant {tenantId} that hasn't performed Initial Config", request.TenantId);
                return MethodResult.CustomerNotFound;
            }
            // Licences are refused with AccountNumberNotSet until an account number exists on the
            // customer.
            if (String.IsNullOrEmpty(customer.AccountNumber))
            {
                _logger.LogError("UpdateLicense called on tenant {tenantId} that has no account number set.", request.TenantId);
                return MethodResult.AccountNumberNotSet;
            }
            try
            {
                // A licence type not listed here calls no licence method, yet the code still saves
                // and returns Success.
                switch (request.LicenseType)
                {
                    case LicenseKeyType.Access:
                        await _licenseManager.UpdateLicense(request.TenantId, customer, request.LicenseKey);
                        break;
                    case LicenseKeyType.Addon:
                        await _licenseManager.UpdateAddonLicense(request.TenantId, customer, request.LicenseKey);
                        break;
                    case LicenseKeyType.Cameras:
                        await _licenseManager.UpdateCameraLicense(request.TenantId, customer, request.LicenseKey);
                        break;
                }
                // Saving after the switch persists the pending changes tracked by this context,
                // including any made to the customer entity that was passed to the licence
                // manager.
                await db.SaveChangesAsync();
                return MethodResult.Success;
            }
            catch (Exception ex)
            {
                // Any exception from the licence manager or from the save is logged with the
                // tenant and reported as UnhandledException instead of propagating out of the
                // handler.
                _logger.LogError(ex, "UpdateLicense called on {tenantId} threw exception", request.TenantId);
                return MethodResult.UnhandledException;
            }
        }
    }
}
