/*
 * AddVisitManagement registers the visit managers. RearrangeVisit runs once at startup over every tenant's visits and re-establishes their check-in and check-out
 * work through VisitPreProcessing. Each tenant's database is opened, its visits minus soft-deleted
 * ones are split by comparing start, end and auto check-out times with the current UTC time, and
 * each group goes to a different scheduling call.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.VisitManagement
{
    public static class DIExtensions
    {
        /// <summary>
        /// The visit, room and reservation managers, the visit e-mails and the check-in/out scheduling of VisitPreProcessing.
        /// Each is made per use: the visit and e-mail managers read the session of the request that makes them.
        /// </summary>
        public static IServiceCollection AddVisitManagement(this IServiceCollection services)
        {
            services.AddTransient<IVisitManager, VisitManager>();
            services.AddTransient<IEmailManager, VisitEmailManager>();
            services.AddTransient<ReservationManager>();
            services.AddTransient<RoomManager>();
            services.AddTransient<VisitPreProcessing>();
            return services;
        }

        public static async Task<IApplicationBuilder> RearrangeVisit(this IApplicationBuilder appBuilder)
        {
            var databaseLocator = appBuilder.ApplicationServices.GetRequiredService<ITenantDatabaseLocator>();
            var scope = appBuilder.ApplicationServices.CreateScope();
            var preProcess = scope.ServiceProvider.GetRequiredService< VisitPreProcessing>();
            var mtm = scope.ServiceProvider.GetRequiredService<IMultiTenantConfigurationManager>();
            // In multi-tenant mode only enabled tenants are processed; otherwise the list holds
            // just the default tenant.
            var toProcess = mtm.MultiTenantMode ? mtm.GetEnabledTenants().ToList() : new List<TenantConfig>()
            {
                mtm.GetDefaulTenant(null)
            };
            foreach (var i in toProcess)
            {
                // The tenant database is disposed after its visits are handled, so each tenant
                // gets a fresh one.
                using (var db = await databaseLocator.LocateDatabase(i.Id))
                {
                    var visits = db.Visits.FilterSoftDeleted();



                    // Each checked-in visit whose auto check-out time has passed is checked out in
                    // turn, waiting for each to finish.
                    var passedChekcout = visits.Where(x => x.UtcAutoCheckOutTime < DateTime.UtcNow && x.Status == VisitStatus.Approved);
                    foreach (var x in passedChekcout)
                    {
                        await preProcess.CheckoutWithReschedule(i.Id, x.Id);
                    }
                    // Status is not tested here; for example, a visit ending 10:00 with auto
                    // check-out 12:00, at 11:00, only gets a check-out scheduled.
                    var passedEndtimeNotYetCheckOut = visits.Where(x => x.UtcAutoCheckOutTime > DateTime.UtcNow && x.UtcEndTime <= DateTime.UtcNow);
                    foreach (var x in passedEndtimeNotYetCheckOut)
                    {
                        preProcess.ScheduleCheckOutForVisit(i.Id, x);
                    }
                    // Ongoing means start has passed and end has not, so both actions are
                    // scheduled.
                    var ongoing = visits.Where(x=>x.UtcEndTime> DateTime.UtcNow && x.UtcStartTime <= DateTime.UtcNow);
                    foreach (var x in ongoing)
                    {
                        preProcess.ScheduleCheckInAndCheckOutForVisit(i.Id, x);
                    }
                    var notYet = visits.Where(x => x.UtcStartTime > DateTime.UtcNow);
                    foreach (var x in notYet)
                    {
                        preProcess.ScheduleCheckInAndCheckOutForVisit(i.Id, x);
                    }
                }
            }
            // The same builder is returned so startup calls can chain.
            return appBuilder;
        }
    }
}
