/*
 * Runs the web server's per-tenant startup work. It migrates each enabled tenant's database in
 * turn and logs progress. It gives customers that have no e-mail templates a default set. Every
 * helper takes the built IApplicationBuilder and gets its services from app.ApplicationServices.
 * A Json.NET contract resolver that honours IgnoreDataMemberAttribute is also defined here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Alerts;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Storage;

namespace ProtectorNet.App.Deployed
{
    /// <summary>
    /// The static helpers below share no state and depend only on the application's service
    /// provider.
    /// </summary>
    public partial class Startup
    {
        private IPathLocator _pathLocator;
        private VendorBase _vendorSpecific;

        // Update database on a tenant basis
        private static async Task UpdateDatabase(IApplicationBuilder app)
        {
            using var serviceScope = app.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope();

            var mtm = app.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();
            // ToList fixes the list of enabled tenants once, so that Count and the loop index can
            // drive the progress messages.
            var tenants = mtm.GetEnabledTenants().ToList();

            var dbLocator = app.ApplicationServices.GetRequiredService<ITenantDatabaseLocator>();

            var migrator = app.ApplicationServices.GetRequiredService<IDatabaseMigrator>();
            var logger = app.ApplicationServices.GetRequiredService<ILogger<Startup>>();

            // Each tenant's migration is awaited before the next one starts. If a migration
            // throws, the loop ends and the tenants after it are not migrated.
            for (var index = 0; index < tenants.Count; index++)
            {
                var tenant = tenants[index];
                logger.LogInformation($"Migrating tenant {index + 1}/{tenants.Count}: {tenant.Id}");
                var result = await migrator.PerformMigration(tenant.Id);
                // With 3 tenants, index 0 logs tenant 1/3 with 2 "tenants" remaining, and index 1
                // logs tenant 2/3 with 1 "tenant" remaining.
                var remaining = tenants.Count - index - 1;
                // Any result other than MigrationMode.UpToDate is reported as "migrated".
                logger.LogInformation($"Tenant {index + 1}/{tenants.Count} {(result == MigrationMode.UpToDate ? "was up to date" : "migrated")}, {remaining} {(remaining == 1 ? "tenant" : "tenants")} remaining");
            }
        }


        /// <summary>
        /// For each enabled tenant, opens its database and gives the nine default templates to
        /// every customer with no templates, then saves once. Seeded customers then have templates,
        /// so running this again adds nothing to them.
        /// </summary>
        private static async Task Seed(IApplicationBuilder app)
        {
            using var serviceScope = app.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope();

            var mtm = app.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>();
            var tenants = mtm.GetEnabledTenants();

            var dbLocator = app.ApplicationServices.GetRequiredService<ITenantDatabaseLocator>();

            var migrator = app.ApplicationServices.GetRequiredService<IDatabaseMigrator>();

            foreach (var tenant in tenants)
            {
                // The tenant's database context is disposed at the end of each iteration, after
                // that tenant's save.
                using var db = await dbLocator.LocateDatabase(tenant.Id);

                // Include loads each customer's templates along with the customer, so the count
                // check below reflects the stored templates.
                var customers = db.Customers.Include(x => x.EmailTemplates);

                //Add default email templates

                foreach (var customer in customers)
                {
                    // Only customers with no templates at all are seeded. A customer with even one
                    // template of its own gets none of the defaults.
                    if (customer.EmailTemplates.Count() == 0)
                    {
                        // Each default has type TemplateType.Visit, and its Name is the file
                        // name without the .html extension.
                        customer.EmailTemplates = new List<EmailTemplate>()

                        {
                            new EmailTemplate()

                            {
                                Type = TemplateType.Visit,
                                Name = "Invitation-attendee",
                                FileName = "Invitation-attendee.html",
                            },
                            new EmailTemplate()
                            {
                                Type = TemplateType.Visit,
                                Name = "Invitation-host",
                                FileName = "Invitation-host.html",
                            },
                            new EmailTemplate()

                            {
                                Type = TemplateType.Visit,
                                Name = "CancelNotification-attendee",
                                FileName = "CancelNotification-attendee.html",
                            },
                            new EmailTemplate()
                            {
                                Type = TemplateType.Visit,
                                Name = "CancelNotification-host",
                                FileName = "CancelNotification-host.html",
                            },
                            new EmailTemplate()

                            {
                                Type = TemplateType.Visit,
                                Name = "MobileCredentialEnrollment",
                                FileName = "MobileCredentialEnrollment.html",
                            },
                            new EmailTemplate()
                            {
                                Type = TemplateType.Visit,
                                Name = "CheckinSuccess-attendee",
                                FileName = "CheckinSuccess-attendee.html",
                            },
                            new EmailTemplate()

                            {
                                Type = TemplateType.Visit,
                                Name = "CheckinSuccess-host",
                                FileName = "CheckinSuccess-host.html",
                            },
                            new EmailTemplate()
                            {
                                Type = TemplateType.Visit,
                                Name = "ApproveRequest",
                                FileName = "ApproveRequest.html",
                            },
                            new EmailTemplate()

                            {
                                Type = TemplateType.Visit,
                                Name = "VisitStatus",
                                FileName = "VisitStatus.html",
                            },
                        };

                        // The same template objects are also added to the EmailTemplates set, so
                        // the context tracks them for insertion on the save below.
                        db.EmailTemplates.AddRange(customer.EmailTemplates);
                    }

                }

                    // One save per tenant commits the new templates of all that tenant's customers
                    // together.
                    await db.SaveChangesAsync();
            }
                
        }
    }

    /// <summary>
    /// Json.NET contract resolver that also excludes any member marked with
    /// IgnoreDataMemberAttribute from serialization.
    /// </summary>
    internal class IgnoreDataMemberContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);
            // The |= keeps a property ignored when the base resolver already ignores it, and also
            // ignores it when the attribute is present.
            prop.Ignored |= member.GetCustomAttributes(typeof(System.Runtime.Serialization.IgnoreDataMemberAttribute), true).Length != 0;
            return prop;
        }
    }
}
