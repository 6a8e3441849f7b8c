/*
 * OnAuthorized is the only entry point that does work: it calls SendDeploymentsAsync, which takes
 * each enabled tenant in turn, looks up that tenant's database, reads its first Customer row and
 * four row counts, and sends one UpdateDeploymentStats message over the connection of the client
 * that StartAsync hands in. Stop and disconnection do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Newtonsoft.Json;

namespace ProtectorNet.Obsidian.Features;

public class Statistics : IObsidianFeature
{
    private readonly ILogger<Statistics> _logger;
    private ObsidianSignalRClientV2 _signalRClient;
    private readonly IMultiTenantConfigurationManager _multiTenantConfigManager;
    private readonly ITenantDatabaseLocator _dbLocator;

    public VendorFeatureFlags? FeatureFlag => null;

    public string Name { get; } = nameof(Statistics);

    public Statistics(ILogger<Statistics> logger,
        IMultiTenantConfigurationManager multiTenantConfigManager,
        ITenantDatabaseLocator dbLocator)
    {
        _logger = logger;
        _multiTenantConfigManager = multiTenantConfigManager;
        _dbLocator = dbLocator;
    }

    /// <summary>
    /// Keeps the client that sending goes through (the client itself takes the features, so it
    /// cannot be handed to the constructor).
    /// </summary>
    public Task StartAsync(ObsidianSignalRClientV2 signalRClient, CancellationToken ct)
    {
        _signalRClient = signalRClient;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken ct)
    {
        return Task.CompletedTask;
    }

    public async Task OnAuthorized()
    {
        await SendDeploymentsAsync();
    }

    public Task OnDisconnection() => Task.CompletedTask;

    private async Task SendDeploymentsAsync()
    {
        IEnumerable<TenantConfig> tenants = _multiTenantConfigManager.GetEnabledTenants();
        // Tenants are handled one after another, so an exception for one tenant ends the loop
        // before any later tenants are sent.
        foreach (var tenant in tenants)
        {
            MainDatabaseContext db = await _dbLocator.LocateDatabase(tenant.Id);

            // No ordering is applied, so only whichever row comes first is reported, and a tenant
            // with no Customer is skipped without sending anything.
            Customer? customer = await db.Customers.FirstOrDefaultAsync();
            if (customer == null)
                continue;
            
            if (!int.TryParse(String.IsNullOrEmpty(customer.AccountNumber) ? "0" : customer.AccountNumber, out int accountNumber))
            {
                _logger.LogWarning("Skipping deployment stats for tenant {TenantId}: account number is not numeric", tenant.Id);
                continue;
            }

            var connection = _signalRClient.Connection;
            // A null or empty account number becomes 0, "1234" becomes 1234, and a non-numeric
            // value skips the tenant; Usage is never set here, so it keeps its default.
            UpdateDeploymentStats deploymentStats = new UpdateDeploymentStats()
            {
                TenantId = tenant.Id,
                UniqueId = customer.UniqueServerId,
                AccountNumber = accountNumber,
                Counts = new Dictionary<string, int>()
                {
                    { "User", await db.Users.FilterSoftDeleted().CountAsync() },
                    { "Doors", await db.Doors.FilterSoftDeleted().CountAsync() },
                    { "Partitions", await db.Partitions.FilterSoftDeleted().CountAsync() },
                    { "Panels", await db.Panels.FilterSoftDeleted().CountAsync() }
                }
            };

            await connection.SendAsync("UpdateDeploymentStats", deploymentStats);
        }
    }

}


public class UpdateDeploymentStats
{
    public int AccountNumber { get; set; }
    public string UniqueId { get; set; }
    public Guid? TenantId { get; set; }
    public Dictionary<string, int> Counts { get; set; }
    public UsageFlag Usage { get; set; }
}
