/*
 * Handles a mobile user's request to pulse a door reader open. It first resolves the caller's card
 * and checks that the card's permissions reach the reader. For Evo-Saffire and Engage-Gateway
 * panels it then decides access itself: it checks disabled flags, start and expiry dates and the
 * user's schedule, and records a denied notification or pulses the wireless locks and records a
 * granted one. Any other panel is sent the card credential directly. `_notificationProcessor`,
 * `_panelDataManager`, `_webLink` and `_engageLink` are the shared services every path goes
 * through.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
    public partial class UserDoorsService : UserServiceBase
    {
        /// <summary>
        /// The reader id comes from the route. Every outcome other than 200 OK carries no body: 401
        /// for no card or a blocked user, 404 for an unknown or unpermitted reader, 400 for a
        /// denial.
        /// </summary>
        [HttpPost("/api/Mobile/Doors/Pulse/{readerId}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult> SendCredentialToPanel([FromRoute] int readerId)
        {

            // The context is disposed when this block ends, which can happen before the background
            // panel send runs, so that task opens its own context.
            using (var mb = await GetDb())
            {
                var tenant = await GetTenant();

                // A null card means the signed-in user has no card, so the request is rejected
                // before any reader lookup.
                var card = await GetUserCard(mb);

                if (card == null)
                    return Unauthorized();

                // Only readers the card's permissions allow are returned, so a reader that exists
                // but is not permitted also yields 404.
                var reader = await FindReaderByUserPermission(card, readerId);

                if (reader == null)
                    return ReturnNotFoundError("readerId", readerId);

                // This check runs after the reader lookup, so an unknown reader is reported as 404
                // even for a user who is blocked from remote unlock.
                if (card.User.PreventRemoteUnlock)
                    return Unauthorized();

                // Stays false unless the user is a master user or one of the user's time spans
                // matches the current time.
                var hasValidTimeZone = false;

                // --- NOTIFICATIONS Create ---
                var createNotification = ProtectorNet.Notifications.NotificationHelpers
                        .CreateNotification(card.CustomerId,
                                            reader.ParentPanel.PartitionId,
                                            DateTime.UtcNow,
                                            DateTime.Now)
                        ;

                // Only these two panel models are validated here. Every other model goes to the
                // final else branch and skips the date and schedule checks.
                if (reader.ParentPanel.PanelModel == "Evo-Saffire" || reader.ParentPanel.PanelModel == "Engage-Gateway")
                {
                    var user = card.User;


                    // Each denial path records a READER_ACCESS_DENIED notification with its own
                    // state value, then updates last-card-swiped, then returns 400.
                    // LastAccessGranted is never reached on these paths.
                    if (user.Disabled || card.Disabled)
                    {
                        // INVALID CARD OR USER
                        createNotification = ProtectorNet.Notifications.NotificationHelpers
                            .CreateNotification(card.CustomerId,
                                                 reader.ParentPanel.PartitionId,
                                                 DateTime.UtcNow,
                                                 DateTime.Now,
                                                 "READER_ACCESS_DENIED"
                                                 )
                            .WithStateVal("NO_PRIVILEGE")
                            .AddUser(card.User, card)
                            .AddReader(reader)
                            .AddDoor(reader.InsideDoor);

                        await _notificationProcessor.Process(tenant.Id, createNotification.Finalize());

                        await _panelDataManager.LastCardSwiped(tenant.Id, card.Id, DateTime.UtcNow);

                        return BadRequest();
                    }


                    // A null ExpiresOn means no expiry. The comparison uses UTC, while the
                    // schedule check below uses local time.
                    if (user.ExpiresOn != null && user.ExpiresOn < DateTime.UtcNow)
                    {
                        // EXPIRED CARD OR USER
                        createNotification = ProtectorNet.Notifications.NotificationHelpers
                            .CreateNotification(card.CustomerId,
                                                 reader.ParentPanel.PartitionId,
                                                 DateTime.UtcNow,
                                                 DateTime.Now,
                                                 "READER_ACCESS_DENIED"
                                                 )
                            .WithStateVal("INVALID_LAST_WORK_DATE")
                            .AddUser(card.User, card)
                            .AddReader(reader)
                            .AddDoor(reader.InsideDoor);

                        await _notificationProcessor.Process(tenant.Id, createNotification.Finalize());

                        await _panelDataManager.LastCardSwiped(tenant.Id, card.Id, DateTime.UtcNow);

                        return BadRequest();
                    }

                    // A null StartedOn means the user may start at once. A start time later than
                    // now is denied.
                    if (user.StartedOn != null && user.StartedOn > DateTime.UtcNow)
                    {
                        // CARD OR USER NOT YET STARTED
                        createNotification = ProtectorNet.Notifications.NotificationHelpers
                            .CreateNotification(card.CustomerId,
                                                 reader.ParentPanel.PartitionId,
                                                 DateTime.UtcNow,
                                                 DateTime.Now,
                                                 "READER_ACCESS_DENIED"
                                                 )
                            .WithStateVal("INVALID_START_WORK_DATE")
                            .AddUser(card.User, card)
                            .AddReader(reader)
                            .AddDoor(reader.InsideDoor);

                        await _notificationProcessor.Process(tenant.Id, createNotification.Finalize());

                        await _panelDataManager.LastCardSwiped(tenant.Id, card.Id, DateTime.UtcNow);

                        return BadRequest();
                    }


                    // Master users skip the schedule lookup entirely.
                    if (user.IsMaster)
                    {
                        hasValidTimeZone = true;
                    }
                    else
                    {

                        // User TimeZone

                        var userApgs =
                                     mb.Users
                                     .FilterSoftDeleted()
                                     .Where(e => e.Id == card.UserId)

                                     .SelectMany(e => e.AccessPrivillegeGroups)

                                     .Select(e => e.AccessPrivilegeGroup)

                                     .Where(e => !e.Disabled)

                                     ;

                        // This query and `userApgs` are only composed at this point. They are
                        // translated as subqueries of the ToListAsync below, which is the only
                        // query that runs.
                        var userTimeZone =
                            mb.APGReaderAssignments
                            .Include(e => e.UserTimeZone)
                            .ThenInclude(e => e.TimeSpans)

                            .Where(e => e.ReaderId == readerId
                                        && userApgs.Contains(e.AccessPrivilegeGroup)
                                        ).Select(e => e.UserTimeZone);

                        // Loads the non-deleted time spans of every time zone that the user's
                        // enabled groups assign to this reader. If no group is assigned, the list
                        // is empty and access is denied.
                        var userTimeSpans = await
                            mb.UserTimeSpans
                            .FilterSoftDeleted()
                            .Where(e => userTimeZone.Contains(e.TimeZone))
                            .ToListAsync();

                        // The match is inclusive at both ends, against the local time of day in
                        // minutes. For example, Monday 08:30 gives 510, which matches an Allowed
                        // Monday span of 480 to 1020, while a Tuesday span or a Denied span would
                        // not.
                        hasValidTimeZone = userTimeSpans.Where(e => e.StartMinFromMidnight <= DateTime.Now.TimeOfDay.TotalMinutes &&
                                                    e.StopMinFromMidnight >= DateTime.Now.TimeOfDay.TotalMinutes &&
                                                    e.TimeSpanState == UserTimeZoneMode.Allowed &&
                                                    e.DayOfWeek == DateTime.Now.DayOfWeek
                                                    ).Any();
                    }

                    

                    if (hasValidTimeZone)
                    {

                        // The Evo-Saffire locksets behind the reader, pulsed through the Kaba event server.
                        var evoSaffirePulse = await mb.EvoSaffireLocksets.Where(e => e.InsideReaderId == reader.Id).Select(e => e.KabaEvoDeviceId).ToListAsync();

                        // Keys combine the gateway serial and link id. ToDictionaryAsync throws on
                        // a duplicate key, so two locks with the same pair on one reader would
                        // fail the request.
                        var schlagePulse =
                            await
                                mb
                                .SchlageLocks
                                .Where(e => e.InsideReaderId == reader.Id)
                                .FilterSoftDeleted()

                                .ToDictionaryAsync(
                                        a => $"{a.GatewaySerialNumber}:{a.LinkId}",
                                        a => a.LinkId
                                    );

                        // Evo-Saffire locksets take priority. Schlage locks are pulsed only when
                        // the reader has no lockset and a gateway is connected.
                        if (evoSaffirePulse.Count > 0)
                        {
                            // Not awaited, so the response is returned without waiting for the pulse.
                            Task.Run(() => _kabaEventServer.PulseDoors(tenant.Id, evoSaffirePulse));
                        }
                        else
                        if (schlagePulse.Count > 0 && _engageLink.Gateway != null)
                            foreach (var item in schlagePulse)
                            {
                                // Starts one unawaited pulse per lock, addressed by LinkId. The
                                // gateway was checked for null just before the loop.
                                Task.Run(async () =>
                                    {
                                        await _engageLink.Gateway.EdgeDeviceLockPulseControl(tenant.Id, item.Key.Split(":")[0], item.Value, new EngageLockState { NextLockState = "momentaryUnlock" });
                                    });
                            }

                        // Unlike the denied notifications, the granted notification carries no
                        // door. Its state value distinguishes master users from schedule-based
                        // grants.
                        createNotification = ProtectorNet.Notifications.NotificationHelpers
                            .CreateNotification(card.CustomerId,
                                                 reader.ParentPanel.PartitionId,
                                                 DateTime.UtcNow,
                                                 DateTime.Now,
                                                 "READER_ACCESS_GRANTED"
                                                 )
                            .AddReader(reader)
                            .AddUser(card.User, card)
                            .WithStateVal(user.IsMaster ? "MASTER" : "ACCESS_GRANTED");

                        await _notificationProcessor.Process(tenant.Id, createNotification.Finalize());
                    }
                    else
                    {

                        // Reached when neither a master flag nor a matching time span allowed
                        // access.
                        createNotification = ProtectorNet.Notifications.NotificationHelpers
                            .CreateNotification(card.CustomerId,
                                                 reader.ParentPanel.PartitionId,
                                                 DateTime.UtcNow,
                                                 DateTime.Now,
                                                 "READER_ACCESS_DENIED"
                                                 )
                            .WithStateVal("WRONG_TZ")
                            .AddUser(card.User, card)
                            .AddReader(reader)
                            .AddDoor(reader.InsideDoor);

                        await _notificationProcessor.Process(tenant.Id, createNotification.Finalize());

                        await _panelDataManager.LastCardSwiped(tenant.Id, card.Id, DateTime.UtcNow);

                        return BadRequest();
                    }



                }
                else
                {
                    // For other panel models the credential is sent straight to the reader's own
                    // panel. No disabled, date or schedule check and no notification happen in
                    // this method.
                    _webLink.SendMobileCredential(tenant.Id, 1, reader.ParentPanel.PanelMacAddress, reader.IndexOnPanel, reader.ParentPanel.Id, reader.ParentPanel.SiteId, card.SiteCode, card.UnsignedCardNumber);
                }

                // Reached only on grant paths. It records last-access-granted before
                // last-card-swiped, and both use the UTC time of this moment.
                await _panelDataManager.LastAccessGranted(tenant.Id, card.Id, DateTime.UtcNow);
                await _panelDataManager.LastCardSwiped(tenant.Id, card.Id, DateTime.UtcNow);

                return Ok(new ValueResponse<int>(1));
            }

        }


    }
}
