/*
 * Fills the rule, metadata-rule and alert-rule managers at startup for each tenant the deployment
 * serves, then runs permission migration and a default dashboard check for that tenant. A
 * single-tenant install runs the same steps once, with Guid.Empty as the tenant id. For each
 * tenant the order is fixed: two built-in metadata rules are added, then RuleLoader loads rules,
 * styles, live camera rules and alert rules. Permission migration and the dashboard check follow.
 */
using App.WebServer;
using Fido2NetLib;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using ProtectorNet.ACE;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Firmware;
using ProtectorNet.Database;
using ProtectorNet.Database.SQL;
using ProtectorNet.Email;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.Notifications;
using ProtectorNet.RealTime;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Middleware;
using ProtectorNet.WebServices.AdministratorService;
using ProtectorNet.WebServices.CustomerService;

namespace ProtectorNet.App.Deployed
{
    public partial class Startup
    {
        /// <summary>
        /// Each step is awaited in turn, so one tenant finishes all of its steps before the next
        /// begins. An exception from any step ends the method, and later tenants are left
        /// unprocessed.
        /// </summary>
        private static async Task LoadRules(IApplicationBuilder app)
        {
            // These are resolved from ApplicationServices, the root provider, not from a request
            // scope.
            var multiTenantConfigurationManager = app.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();
            var ruleLoader = app.ApplicationServices.GetRequiredService<RuleLoader>();

            var ruleManager = app.ApplicationServices.GetRequiredService<IRuleManager>();
            var metadataRuleManager = app.ApplicationServices.GetRequiredService<IRuleMetadataManager>();
            var alertRuleManager = app.ApplicationServices.GetRequiredService<IAlertRuleManager>();

            var pathLocator = app.ApplicationServices.GetRequiredService<IPathLocator>();
            var permissionMigrator = app.ApplicationServices.GetRequiredService<IPermissionMigrator>();

            // Single-tenant mode runs the same per-tenant steps as the loop below, using
            // Guid.Empty as the tenant id.
            if (!multiTenantConfigurationManager.MultiTenantMode)
            {
                // Both built-in metadata rules use the fixed ids "-1" and "-2". They are added
                // before LoadStyles and LoadLiveCameraRules put the stored rules into the same
                // manager.
                metadataRuleManager.AddRule(Guid.Empty, new UserImageMetadataRule(pathLocator, Guid.Empty, "-1"));
                metadataRuleManager.AddRule(Guid.Empty, new AcknowledgeMetadataRule(Guid.Empty, "-2"));

                await ruleLoader.LoadRules(Guid.Empty, ruleManager);
                await ruleLoader.LoadStyles(Guid.Empty, metadataRuleManager);
                await ruleLoader.LoadLiveCameraRules(Guid.Empty, metadataRuleManager);
                await ruleLoader.LoadAlertRules(Guid.Empty, alertRuleManager);
                await permissionMigrator.Migrate(Guid.Empty);

                // Ensure default dashboard exists for the default tenant
                await DefaultDashboard.EnsureDefaultDashboardExistsAsync(app.ApplicationServices, Guid.Empty);
            }
            else
            {
                // Only enabled tenants are processed, so an empty list leaves every manager
                // without rules.
                var tenants = multiTenantConfigurationManager.GetEnabledTenants();
                foreach (var tenant in tenants)
                {
                    metadataRuleManager.AddRule(tenant.Id, new UserImageMetadataRule(pathLocator, tenant.Id, "-1"));
                    metadataRuleManager.AddRule(tenant.Id, new AcknowledgeMetadataRule(tenant.Id, "-2"));

                    // The same manager instances receive every tenant's rules, and each call
                    // passes tenant.Id.
                    await ruleLoader.LoadRules(tenant.Id, ruleManager);
                    await ruleLoader.LoadStyles(tenant.Id, metadataRuleManager);
                    await ruleLoader.LoadLiveCameraRules(tenant.Id, metadataRuleManager);
                    await ruleLoader.LoadAlertRules(tenant.Id, alertRuleManager);
                    await permissionMigrator.Migrate(tenant.Id);

                    // Ensure default dashboard exists for the tenant
                    await DefaultDashboard.EnsureDefaultDashboardExistsAsync(app.ApplicationServices, tenant.Id);
                }
            }
        }
    }
}
