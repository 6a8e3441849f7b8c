/*
 * Pushes a tenant's access data to one DSR lock server. UpdateDSRLocks loads the DSR record from
 * the tenant's database, takes the tenant's first session, finds the connection whose address
 * matches the DSR, and builds an access control client from it. Over that one client and one
 * database context it sends each card of every user in the DSR's partition through addUser. It
 * then hands the same pair to the schedule helper for schedules, holidays and holiday groups, and
 * saves the context last. Any exception stops the run and is only logged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Holidays;
using ProtectorNet.Licensing;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.Lockset.Schlage.Common;
using System.ServiceModel;
using User = ProtectorNet.Db.User;

namespace ProtectorNet.Assa.SessionStore
{
    public partial class OdysseyDSRLinkMethods : IOdysseyDSRLink
    {
        private readonly IAdminActivityFactory _adminActivityFactory;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IDSRSessionStore _dSRSessionStore;
        private readonly ICredentialConverter _credentialConverter;
        private readonly IDSRScheduleHelper _dSRSchedulerHelper;
        private readonly IHolidayGenerator _holidayGenerator;
        private readonly ILicenseCalculator _licenseCalculator;
        private readonly ILicenseDirector _licenseDirector;
        private readonly ICommonLinkers _commonLinkers;
        protected readonly IDSRSessionStore _sessionStore;
        private readonly ILogger<OdysseyDSRLinkMethods> _logger;
        /// <summary>
        /// Dependencies come from the container; UpdateDSRLocks uses the database locator, the
        /// session store, the schedule helper and the logger.
        /// </summary>
        public OdysseyDSRLinkMethods(ITenantDatabaseLocator databaseLocator,  IAdminActivityFactory adminActivityFactory, IDSRSessionStore dSRSessionStore, ICredentialConverter credentialConverter, IDSRScheduleHelper dSRSchedulerHelper, IHolidayGenerator holidayGenerator, ILicenseCalculator licenseCalculator, ILicenseDirector licenseDirector,  IDSRSessionStore sessionStore, ICommonLinkers commonLinkers, ILogger<OdysseyDSRLinkMethods> logger)
        {
            _adminActivityFactory = adminActivityFactory;
            _databaseLocator = databaseLocator;
            _dSRSessionStore = dSRSessionStore;
            _credentialConverter = credentialConverter;
            _dSRSchedulerHelper = dSRSchedulerHelper;
            _holidayGenerator = holidayGenerator;
            _licenseCalculator = licenseCalculator;
            _licenseDirector = licenseDirector;
            _dSRSessionStore = dSRSessionStore;
            _commonLinkers = commonLinkers;
            _logger = logger;
        }
        /// <summary>
        /// Returns without doing anything, and without logging, when the DSR row, the tenant
        /// session, the matching connection or a usable client is missing.
        /// </summary>
        public async Task UpdateDSRLocks(Guid tenantId,int dsrId)
        {
            try
            {
                using MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
                AssaDSR dsr = await db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == dsrId).FirstOrDefaultAsync();
                if (dsr != null)
                {
                    // Only the first session of the tenant is searched; when the tenant has none,
                    // the method ends here.
                    IDSRSession dsrSession = _dSRSessionStore.GetSessionsByTenant(tenantId).FirstOrDefault();

                    if (dsrSession != null)
                    {
                        // A connection is used only when its ServerAddress equals the DSR's stored
                        // DSRAddress; other connections in the session are ignored.
                        IDSRConnection? connection = dsrSession.Connections.Where(e => e.ServerAddress == dsr.DSRAddress).FirstOrDefault();
                        if (connection != null)
                        {
                            IDSRClientWS clientWS = connection.ClientWS;
                            AccessControlInterfaceClient accessControlInterfaceClient = clientWS.CreateConfiguredAccessControlClient();
                            try
                            {
                            // A faulted channel cannot carry calls, so the whole push is skipped
                            // instead of failing on the first request.
                            if (accessControlInterfaceClient != null && accessControlInterfaceClient.InnerChannel.State != CommunicationState.Faulted)
                            {
                                //assign users to door

                                List<User> users = await db.Users.Include(e => e.Cards).FilterSoftDeleted().Where(e =>  e.Partitions.Any(p => p.PartitionId == dsr.PartitionId)).ToListAsync();
                                foreach (User user in users)
                                {
                                    // Cards are read again for each user, and each card gets its
                                    // own addUser call, so a user with no cards sends nothing.
                                    Card[] cards = await db.Cards.FilterSoftDeleted().Where(e => e.UserId == user.Id).ToArrayAsync();
                                    for (int card = 0; card < cards.Count(); card++)
                                    {
                                        string response = await addUser(cards[card], user, dsr.Id, db, accessControlInterfaceClient, cards[card].Id);
                                    }
                                }
                                // These six calls run in this order only after all cards are sent,
                                // each awaited before the next, all scoped to the DSR's partition.
                                await _dSRSchedulerHelper.AddUserTimeZoneSchedule(db, accessControlInterfaceClient, dsrId, dsr.PartitionId, true);
                                await _dSRSchedulerHelper.AddDoorTimeZoneSchedule(db, accessControlInterfaceClient, dsrId, dsr.PartitionId, true);
                                await _dSRSchedulerHelper.AddOTRTimeZoneSchedule(db, accessControlInterfaceClient, dsrId, dsr.PartitionId, true);
                                await _dSRSchedulerHelper.AddHolidays(db, accessControlInterfaceClient, dsrId, dsr.PartitionId, true);
                                await _dSRSchedulerHelper.AddDoorHolidayGroups(db, accessControlInterfaceClient, dsrId, dsr.PartitionId, true);
                                await _dSRSchedulerHelper.AddUserHolidayGroups(db, accessControlInterfaceClient, dsrId, dsr.PartitionId, true);
                                // Saves whatever the calls above tracked on db; if any earlier
                                // step throws, this line is never reached and nothing is saved.
                                await db.SaveChangesAsync();
                            }
                            }
                            finally
                            {
                                if (accessControlInterfaceClient != null)
                                {
                                    if (accessControlInterfaceClient.State == CommunicationState.Faulted)
                                    {
                                        accessControlInterfaceClient.Abort();
                                    }
                                    else
                                    {
                                        try { accessControlInterfaceClient.Close(); }
                                        catch { accessControlInterfaceClient.Abort(); }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The exception is swallowed, so callers always see the task complete normally
                // even when the push failed.
                _logger.LogError(e.Message,(object)e);
            }
        }
    }
}
