/*
 * Disables and purges cards that have been inactive longer than a partition's expiry period, for
 * every enabled tenant, or for the default tenant in single-tenant mode. For each tenant, Execute
 * opens its database and reads the non-deleted partitions and connected panels. For each partition
 * it queries and then purges the affected cards. It updates the DSR user of every card that has a
 * user and sends a disable command to every connected panel, then updates the Engage locks once.
 */
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers.Gen1
{
    static class DisableInactiveCards
    {
        internal static System.Action<ITaskManagerHandle> DisableInactiveCredential(IMultiTenantConfigurationManager mtm, ITenantDatabaseLocator databaseLocator, IDatabaseOperations dbOperations, IPanelStateManager _panelStateManager, ILogger _logger, IOdysseyDSRLink _IOdysseyDSRLink, IEngageLink _IEngageLink)
        {
            return handle =>
            {
                // The action returns at once and the started task is discarded, so failures
                // surface only through the logging inside Execute.
                _ = Task.Factory.StartNew(async () =>
                {
                    await DisableInactiveCards.Execute(mtm, databaseLocator, dbOperations, _panelStateManager, _logger, _IOdysseyDSRLink, _IEngageLink);
                });

            };
        }

        public static async Task Execute(IMultiTenantConfigurationManager mtm, ITenantDatabaseLocator databaseLocator, IDatabaseOperations dbOperations, IPanelStateManager _panelStateManager, ILogger _logger, IOdysseyDSRLink _IOdysseyDSRLink, IEngageLink _IEngageLink)
        {
            try
            {
                // In single-tenant mode only the default tenant is processed.
                List<TenantConfig> toProcess = mtm.MultiTenantMode ? mtm.GetEnabledTenants().ToList() : new List<TenantConfig>(new TenantConfig[] { mtm.GetDefaulTenant(null) });

                foreach (var item in toProcess)
                {
                    try
                    {
                    using (MainDatabaseContext db = await databaseLocator.LocateDatabase(item.Id))
                    {
                        var partitions = (await db.Partitions.FilterSoftDeleted().ToListAsync());
                        var panels = await _panelStateManager.Connected(item.Id);
                        bool hasUpdated = false;
                        foreach (Partition part in partitions)
                        {
                            DateTime date = DateTime.UtcNow;
                            int cardExpiryTime = part.CardExpiryTime.GetValueOrDefault();
                            double hours = -1 * cardExpiryTime;
                            // Example: a CardExpiryTime of 48 gives a cutoff 48 hours before now;
                            // a null, zero or negative value fails the check below, so that
                            // partition is skipped.
                            DateTime cardExpiry = date.AddHours(hours);    // Getting "n" hour back  by subtracting  sign

                            if (cardExpiryTime > 0)
                            {
                                // The query runs before the purge, which uses the same cutoff, so
                                // this list holds the cards as they were before purging.
                                List<Card> cards = (await dbOperations.QueryInactiveCards(db.Database.GetDbConnection(), cardExpiry)).ToList();

                                await dbOperations.PurgeInactiveCards(db.Database.GetDbConnection(), cardExpiry);


                                foreach (Card card in cards.Where(e => e.UserId.HasValue))
                                {
                                    User user = await dbOperations.QueryUser(db.Database.GetDbConnection(), card.UserId.Value);
                                    await _IOdysseyDSRLink.EnableDisableDSRUser(item.Id, user);
                                    hasUpdated = true;
                                    // Disable Credential in door controller
                                    foreach (var panel in panels)
                                    {
                                        // A failure on one panel is logged, and the loop moves on
                                        // to the remaining panels and cards.
                                        try
                                        {
                                            await panel.Send(new UserDisableCommand(panel.PanelId, (ushort)card.SiteCode, (uint)card.CardNumber));
                                            _logger.LogInformation("Disabling user {Name} credential {SiteCode}-{CardNumber} due to expiry", user.Name, card.SiteCode, card.CardNumber);
                                        }
                                        catch (Exception e)
                                        {
                                            _logger.LogError(e, "Error Disabling Credential");
                                        }

                                    }
                                }
                            }
                        }
                        // Engage locks are updated once per tenant rather than per card, and only
                        // when at least one card with a user was processed.
                        if (hasUpdated)
                            await _IEngageLink.UpdateEngageLocks(item.Id, 0);
                    }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches everything, so a failure never escapes the background task.
                _logger.LogError(ex.ToString());
            }
        }
    }
}
