/*
 * Decodes one reader event from a panel session into a notification context, or null when nothing
 * should be shown. The reader is resolved first, then its door and a reader status entry under the
 * session status, and the event code is taken from the event type shifted by the caller's
 * readerMod. Each code picks its own mix of steps: a credential lookup by site code (WParam) and
 * card number (DParam), linking triggers, last-swipe and last-access writes, alarm hooks and raw
 * card data hooks. The notification factory builds the result last, so every side effect of an
 * event has already run before its notification is built.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.Notifications;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Health.Abstract;
using ProtectorNet.ACE;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Licensing.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using System.Threading.Tasks;
using ProtectorNet.AD.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.ByteTools;

namespace ProtectorNet.Controllers
{
    public partial class EventProcessor : IEventProcessor
    {
        /// <summary>
        /// Returns null for a missing panel, an unknown reader and several suppressed or unresolved
        /// cases, so callers must treat null as "no notification". All lookups and writes are
        /// scoped by session.TenantId, and card lookups are also scoped by the panel's PartitionId.
        /// </summary>
        private async Task<CreateNotificationContext> HandleReaderEvent(IGen1PanelSession session, IPanelEvent panelEvent, HardwarePanel panel, Site site, int readerMod)
        {
            // Checked before any lookup, so an event from a panel with no hardware record has no
            // side effects at all.
            if (panel == null)
            {
                return null;
            }

            // DeviceId carries the reader's device identifier, which is cast to int for the
            // lookup.
            var reader = await _panelDataManager.FindReader(session.TenantId, (int)panelEvent.DeviceId);
            // Without a reader no door, status or trigger can be resolved, so the whole event is
            // dropped here.
            if (reader == null)
            {
                return null;
            }

            // Read once and passed to every factory call as the display name.
            var readerName = reader.Name;
            // The door may be null because a reader need not be linked to one; the cases below
            // either skip door-only work on null or pass the null through.
            var door = await _panelDataManager.FindDoorByReader(session.TenantId, (int)session.PanelId, reader.Id);

            // Runs for every reader event, though only the reader status case writes to it. The
            // child is keyed by the reader's IndexOnPanel, and its entity type is Aperio for
            // Aperio panels. On other panels it is OSDP when the reader has a positive OSDPAddress
            // and Wiegand when the address is zero or less.
            var readerStatus = session.Status.GetOrAddChild(_statusTracker, StatusEntityCategory.Reader, reader.IndexOnPanel,
                !panel.Is().Aperio()
                    ? (reader.OSDPAddress > 0 ? ReaderEntityType.OSDP.ToString() : ReaderEntityType.Wiegand.ToString())
                    : ReaderEntityType.Aperio.ToString());

            // The byte cast keeps only the low eight bits of the shifted value. For example, an
            // EventType of 0x0103 with readerMod 8 gives 0x01, which selects the card valid case.
            var eventMask = (byte)(panelEvent.EventType >> readerMod);
            switch (eventMask)
            {
                case 2: // wrong time zone
                {
                    // The final true argument is passed in every card lookup in this method, so
                    // all cases resolve credentials the same way.
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    // The display name falls back to the localized unknown-user text when the card
                    // has no user or was not found. The same pattern repeats in the cases below.
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // The AccessDenied trigger fires even when the card was not found, and then
                    // receives a null user and card.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.AccessDenied, card?.User, card);
                    if (card != null)
                    {
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderWrongTimeZoneNotification(panelEvent, site, panel, reader, door, card, card?.User, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 3: // card access denied
                {
                    // The user may be unknown here, so the denial is still linked and reported for
                    // unregistered credentials.
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.AccessDenied, card?.User, card);
                    // The last-swipe time is written only for a known credential, because a card
                    // id is needed to store it.
                    if (card != null)
                    {
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderNoPrivilegeNotification(panelEvent, site, panel, reader, door, card?.User, card, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 0: // card invalid
                {
                    // An invalid card usually has no record, so the lookup result is expected to
                    // be null here more often than in other cases.
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    if (card != null)
                    {
                        // This write happens before the placeholder card is created below, so the
                        // placeholder is never recorded as swiped.
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    // The raw card data subscription is told about the denial before any
                    // placeholder exists, using the panel id and reader id instead of the card.
                    await _rawCardDataSubscription.OnAccessDenied(session.TenantId, panelEvent, (int)session.PanelId, reader.Id);

                    // The placeholder is built after the user string was computed, so the
                    // notification still shows the unknown-user text.
                    if (card == null)
                    {
                        // Id 0 and an empty name mark a placeholder that has no database record.
                        // Site code and card number are copied from WParam and DParam, so linked
                        // actions and the notification still carry the presented credential. For
                        // example, WParam 12 and DParam 3456 give SiteCode 12 and CardNumber 3456.
                        card = new Card() { Id = 0, Name = "", SiteCode = (int)panelEvent.WParam, CardNumber = (int)panelEvent.DParam };
                    }
                    // After the placeholder step card is always non-null, so the null-conditional
                    // on card only matters for its User.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.AccessDenied, card?.User, card);
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderCardInvalidNotification(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, panelEvent.DParam);
                }
                case 1: // card valid
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // The Access trigger fires before the credential check below, so linked
                    // actions run even when the card then turns out not to be found.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.AccessGranted, card?.User, card);
                    // Alarm integration and access timestamps need a door, so a granted swipe on a
                    // reader with no door only fires the link trigger.
                    if (door != null)
                    {
                        // The alarm hook is called for any granted event at a door, whether or not
                        // the credential was found.
                        await _alarmIntegration.OnAccessGranted(session.TenantId, door.Id, panelEvent);
                        if (card != null)
                        {
                            // Last access granted is written before last swiped, and both use the
                            // panel's event time in UTC rather than the time the event is
                            // processed.
                            await _panelDataManager.LastAccessGranted(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                            await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                        }
                    }
                    // A granted event for an unknown credential is logged and produces no
                    // notification, though its trigger and alarm hook have already run.
                    if (card == null)
                    {
                        _log.LogError("Failed to lookup credential with sitecode {0} and card number {1}.", panelEvent.WParam, panelEvent.DParam);
                        return null;
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderCardValidNotification(panelEvent, site, panel, reader, door, card?.User, card, readerName, user, (int)panelEvent.WParam, panelEvent.DParam);
                }
                case 5: // keypad blocked
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderKeypadBlockedTemperatelyNotification(panelEvent, site, panel, reader, door, readerName);
                case 4: // pin incorrect
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderPinIncorrectNotification(panelEvent, site, panel, reader, door, readerName);
                case 6: // start working date invalid
                {
                    // The lookup and the last-swipe write match the card invalid case, but no
                    // placeholder card is created for this event.
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    if (card != null)
                    {
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    // The denial trigger fires before the null check, so linked actions run for
                    // both known and unknown credentials.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.AccessDenied, card?.User, card);
                    // Unlike the denied cases above, an unknown credential here produces no
                    // notification, only a log entry.
                    if (card == null)
                    {
                        _log.LogError("Failed to lookup credential with sitecode {0} and card number {1}.", panelEvent.WParam, panelEvent.DParam);
                        return null;
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderCardStartWorkingDateInvalidNotificaiton(panelEvent, site, panel, card?.User, card, reader, readerName, user, panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 7: // last working date invalid
                {
                    // Handled exactly like the start working date case, except for the factory
                    // method and the door argument it passes.
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    if (card != null)
                    {
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.AccessDenied, card?.User, card);
                    if (card == null)
                    {
                        _log.LogError("Failed to lookup credential with sitecode {0} and card number {1}.", panelEvent.WParam, panelEvent.DParam);
                        return null;
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderCardLastWorkingDateInvalidNotificaiton(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 8: // master card
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    // This case checks for the card before any side effect, so a master event with
                    // an unknown credential fires no trigger and writes nothing.
                    if (card == null)
                    {
                        _log.LogError("Failed to lookup master credential with sitecode {0} and card number {1}.", panelEvent.WParam, panelEvent.DParam);
                        return null;
                    }
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // A master card is linked as a normal Access trigger, not a separate trigger
                    // type.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.AccessGranted, card?.User, card);

                    // The card is known to be non-null by this point, so only the door decides
                    // whether the alarm hook and timestamps run.
                    if (door != null)
                    {
                        await _alarmIntegration.OnAccessGranted(session.TenantId, door.Id, panelEvent);
                        await _panelDataManager.LastAccessGranted(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderCardMasterNotificaiton(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 9: // expect pin
                {
                    // This event marks the step before PIN entry, so it fires no trigger and
                    // writes no timestamps. The card is looked up only to name the user.
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderCardExpectPinNotificaiton(panelEvent, site, panel, reader, door, card?.User, card, readerName, user);
                }
                case 10: // pin valid
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card != null && card.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // As with a valid card, the Access trigger fires before the credential is
                    // checked.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.AccessGranted, card?.User, card);

                    // Both door and card are required here, so the alarm hook is also skipped for
                    // an unknown credential, unlike the card valid case.
                    if (door != null && card != null)
                    {
                        await _alarmIntegration.OnAccessGranted(session.TenantId, door.Id, panelEvent);
                        await _panelDataManager.LastAccessGranted(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    // Only DParam is passed to this factory method, not the site code.
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderCardPinValidNotificaiton(panelEvent, site, panel, reader, door, card?.User, card, readerName, user, (int)panelEvent.DParam);
                }
                // Codes 11 and 21 share one handler and one notification.
                case 11:
                case 21: // first card in privilege
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // Uses the PrivilegedFirst trigger, so links configured for the first
                    // privileged card are kept apart from ordinary access links.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.FirstCardIn, card?.User, card);

                    // The access timestamps are written only when the reader has a door, and they
                    // come after the alarm hook.
                    if (door != null)
                    {
                        await _alarmIntegration.OnAccessGranted(session.TenantId, door.Id, panelEvent);
                        if (card != null)
                        {
                            await _panelDataManager.LastAccessGranted(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                            await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                        }
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventFirstFirstCardInPrivilegeNotification(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 12: // triple swipe
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // The TripleSwipe trigger fires for the swipe itself, and code 13 below
                    // reports the action that the swipe then started.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.TripleSwipe, card?.User, card);
                    // The access timestamps are written whether or not the reader has a door,
                    // unlike the granted cases above.
                    if (card != null)
                    {
                        await _panelDataManager.LastAccessGranted(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventTripleSwipeActivated(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, panelEvent.DParam);
                }
                case 13: // triple swipe action activated
                {
                    // On PRS sessions only the low byte of WParam is used, read as a panel action
                    // code. On other sessions all of WParam is read as a reader special action
                    // code. In both branches the full WParam is also passed on unchanged.
                    if (panelEvent.Session.Is().PRS())
                    {
                        // For example, a WParam of 0x0112 keeps only 0x12, which is 18, as the
                        // action code.
                        var actionCode = panelEvent.WParam & 255;
                        return _notificationFactory.PanelEventNotifications.CreateReaderEventTripleSwipeActionActivated(panelEvent, site, panel, reader, door, readerName, (PanelActionCode)(short)actionCode, (uint)panelEvent.WParam);
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventTripleSwipeActionActivated(panelEvent, site, panel, reader, door, readerName, (ReaderSpecialActionCode)panelEvent.WParam, (uint)panelEvent.WParam);
                }
                case 16: // user action
                {
                    // WParam values above 225 are dropped before any mapping, so the low-byte
                    // masks below only see values from 0 to 225.
                    if (panelEvent.WParam > 225)
                    {
                        return null;
                    }
                    // This case tests PRS, while the reader action case further down tests
                    // PRSDoor. The two families of sessions choose their action codes differently.
                    if (panelEvent.Session.Is().PRS())
                    {
                        var panelAction = (PanelActionCode)(short)(panelEvent.WParam & 255);
                        return _notificationFactory.PanelEventNotifications.CreateReaderUserActionNotification(panelEvent, site, panel, reader, door, readerName, panelAction);
                    }
                    var specialAction = (ReaderSpecialActionCode)(panelEvent.WParam & 255);
                    // A zero special action code means no action, so the event produces no
                    // notification.
                    if ((int)specialAction > 0)
                    {
                        return _notificationFactory.PanelEventNotifications.CreateReaderUserActionNotification(panelEvent, site, panel, reader, door, readerName, specialAction);
                    }
                    return null;
                }
                case 15: // user triggered action
                {
                    // The credential is looked up before the PRS check, so the lookup also runs on
                    // sessions whose event is then dropped.
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // User-triggered actions are reported only for PRS sessions, and other session
                    // types return no notification.
                    if (!panelEvent.Session.Is().PRS())
                    {
                        return null;
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventUserTriggeredAction(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 17: // user action denied
                {
                    // A denied user action records the swipe time of a known credential but fires
                    // no link trigger.
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    if (card != null)
                    {
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventUserActionDenied(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 14: // wrong security level
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // As with a denied user action, only the swipe time is recorded, and no
                    // trigger or alarm hook runs.
                    if (card != null)
                    {
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventReaderCardWrongSecurityLevelNotification(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, panelEvent.DParam);
                }
                case 20: // banned from unlocking
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    if (card != null)
                    {
                        await _panelDataManager.LastCardSwiped(session.TenantId, card.Id, panelEvent.EventDate.UtcDateTime);
                    }
                    // This case uses a door trigger rather than a reader trigger, so it is keyed
                    // by the door and carries no user or card.
                    await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, door, DoorTriggers.DoorPreventUnlocking);
                    return _notificationFactory.PanelEventNotifications.CreateReaderDoorBannedFromUnlockingNotification(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 19: // apb violated but allowed
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // Passback is violated here but access is still allowed, and only the passback
                    // trigger runs. No access timestamp or alarm hook is called.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.APBSoftViolation, card?.User, card);
                    return _notificationFactory.PanelEventNotifications.CreateReaderApbViolatedButAllowedNotification(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 18: // apb violated but not allowed
                {
                    var card = await _panelDataManager.FindCard(session.TenantId, panel.PartitionId, panelEvent.WParam, panelEvent.DParam, true);
                    var user = card?.User != null ? card.User.FirstName + " " + card.User.LastName : Lang.Generic.UnknownUser;
                    // The denied passback variant has the same shape as the allowed one, with its
                    // own trigger and notification.
                    await _linkingManager.TriggerReader(session.TenantId, panelEvent, session, site, panel, door, reader, ReaderTriggers.APBHardViolation, card?.User, card);
                    return _notificationFactory.PanelEventNotifications.CreateReaderApbViolatedNotAllowedNotification(panelEvent, site, panel, card?.User, card, reader, door, readerName, user, (int)panelEvent.WParam, (int)panelEvent.DParam);
                }
                case 30: // locked card format
                {
                    // A per-panel flag silences locked card format reports completely, with no
                    // logging.
                    if (panel.SuppressInvalidCardFormatEvents)
                    {
                        return null;
                    }
                    var siteCode = panelEvent.WParam;
                    var cardNumber = panelEvent.DParam;
                    // For example, WParam 12 and DParam 3456 give the text "12-3456".
                    var cardData = $"{siteCode}-{cardNumber}";
                    return _notificationFactory.PanelEventNotifications.CreateReaderLockedCardFormatNotification(panelEvent, site, panel, reader, door, readerName, cardData);
                }
                case 22: // reader action
                {
                    // Uses the same upper limit as the user action case, so WParam values above
                    // 225 produce nothing.
                    if (panelEvent.WParam > 225)
                    {
                        return null;
                    }
                    if (panelEvent.Session.Is().PRSDoor())
                    {
                        var panelAction = (PanelActionCode)(short)(panelEvent.WParam & 255);
                        return _notificationFactory.PanelEventNotifications.CreateReaderActionNotification(panelEvent, site, panel, reader, door, readerName, panelAction);
                    }
                    var specialAction = (ReaderSpecialActionCode)(panelEvent.WParam & 255);
                    // Unlike the user action case, a zero special action code is still reported
                    // here.
                    return _notificationFactory.PanelEventNotifications.CreateReaderActionNotification(panelEvent, site, panel, reader, door, readerName, specialAction);
                }
                case 31: // unknown card format
                {
                    // The raw card data subscription sees the event first. When it reports the
                    // format as received, the event is consumed and neither the warning nor the
                    // notification follows.
                    var unknownCardFormatReceived = await _rawCardDataSubscription.OnUnknownCardFormat(session.TenantId, panelEvent, (int)session.PanelId, reader.Id);
                    if (unknownCardFormatReceived)
                    {
                        return null;
                    }
                    // The suppression flag is checked after the subscription, so a suppressed
                    // panel still feeds raw card data to that subscription.
                    if (panel.SuppressUnknownCardFormatEvents)
                    {
                        return null;
                    }
                    // The low byte of WParam is the format's bit count, and any value above 255
                    // marks a high format. For example, WParam 26 gives 26 bits, not high, and
                    // leads to a notification. WParam 282 (0x11A) also gives 26 bits but is high,
                    // so it is only logged.
                    var cardFormatIsHigh = panelEvent.WParam > 255;
                    var cardFormatBits = panelEvent.WParam & 255;
                    // The raw data is logged as eight uppercase hex digits with leading zeros, for
                    // example 0x1A2B becomes "00001A2B".
                    var data = panelEvent.DParam.ToString("X8");
                    _log.LogWarning("Unknown card format received. Number of bits: {0}, isHigh: {1}, data: {2}", cardFormatBits, cardFormatIsHigh, data);
                    if (!cardFormatIsHigh)
                    {
                        return _notificationFactory.PanelEventNotifications.CreateReaderUnknownCardFormat(panelEvent, site, panel, reader, door, readerName, cardFormatBits);
                    }
                    return null;
                }
                case 23: // reader status
                {
                    // The low byte of WParam selects the status kind and the bits above it carry
                    // the new state. For example, WParam 0x0101 is kind 1, the connection status,
                    // with state value 1.
                    var statusType = panelEvent.WParam & 255;
                    switch (statusType)
                    {
                        case 0:
                            // The tamper state is written into the reader status child created at
                            // the top of the method, with the event time in UTC as its timestamp.
                            readerStatus.UpdateState("Tamper", (ReaderTamper)(panelEvent.WParam >> 8), panelEvent.EventDate.UtcDateTime);
                            return _notificationFactory.PanelEventNotifications.CreateReaderTamperStatusNotification(panelEvent, site, panel, reader);
                        case 1:
                            readerStatus.UpdateState("Connection", (ReaderConnection)(panelEvent.WParam >> 8), panelEvent.EventDate.UtcDateTime);
                            return _notificationFactory.PanelEventNotifications.CreateReaderConnectionStatusNotification(panelEvent, site, panel, reader);
                        case 2:
                            // A data status is reported but does not update the reader status
                            // child.
                            return _notificationFactory.PanelEventNotifications.CreateReaderDataStatusNotification(panelEvent, site, panel, reader);
                        default:
                            // Unknown status kinds fall back to the generic unknown-event handler
                            // instead of returning null.
                            return HandleUnknownEvent(session, panelEvent, panel, site);
                    }
                }
                case 29: // extra information about a previous reader event
                {
                    // Bits 8 to 15 of WParam name the earlier reader event, and the low byte holds
                    // the detail code. The byte cast drops anything above bit 15.
                    var originalEvent = (EventReader)(byte)(panelEvent.WParam >> 8);
                    // The extra info text stays empty only if a mapped branch does not assign it,
                    // and every branch below either assigns it or throws.
                    var extraInfo = "";
                    switch (originalEvent)
                    {
                        case EventReader.EventReaderWrongTimeZone:
                            var wrongTimeZone = (EventReaderWrongTimeZone)(panelEvent.WParam & 255);
                            // Each known detail code maps to its own enum member name as plain
                            // text. Any other code throws NotImplementedException, which leaves
                            // this method and reaches the caller.
                            extraInfo = wrongTimeZone switch
                            {
                                EventReaderWrongTimeZone.DoorChangedFromCardAndPIN => "DOOR_CHANGED_FROM_CARDANDPIN",
                                EventReaderWrongTimeZone.UserTZNotAllowed => "USER_TZ_NOT_ALLOWED",
                                EventReaderWrongTimeZone.DoorIsInPINMode => "DOOR_IS_IN_PIN_MODE",
                                EventReaderWrongTimeZone.DoorIsInCardMode => "DOOR_IS_IN_CARD_MODE",
                                EventReaderWrongTimeZone.DoorIsInDualCardMode => "DOOR_IS_IN_DUAL_CARD_MODE",
                                EventReaderWrongTimeZone.DoorIsInCardAndPinMode => "DOOR_IS_IN_CARDANDPIN_MODE",
                                _ => throw new NotImplementedException($"EventReaderExtraInfo does not have a mapping for EventReaderWrongTimeZone {wrongTimeZone}")
                            };
                            break;
                        case EventReader.EventReaderNoPrivilege:
                            // Uses the same low-byte detail layout as the wrong time zone branch,
                            // with its own set of reasons.
                            var noPrivilege = (EventReaderNoPrivilege)(panelEvent.WParam & 255);
                            extraInfo = noPrivilege switch
                            {
                                EventReaderNoPrivilege.ReaderIsKeypadOnly => "READER_IS_KEYPAD_ONLY",
                                EventReaderNoPrivilege.UserDoorFlagDisabled => "USER_DOOR_FLAG_DISABLED",
                                EventReaderNoPrivilege.UserElevatorFlagDisabled => "USER_ELEVATOR_FLAG_DISABLED",
                                EventReaderNoPrivilege.DoorIsInExternalAlarm => "DOOR_IS_IN_EXTERNAL_ALARM",
                                EventReaderNoPrivilege.DoorIsInLockdownMode => "DOOR_IS_IN_LOCKDOWN_MODE",
                                EventReaderNoPrivilege.DoorIsInDualCardNotSupervisor => "DOOR_IS_IN_DUALCARD_NOT_SUPERVISOR",
                                EventReaderNoPrivilege.DualCardDuplicate => "DUAL_CARD_DUPLICATE",
                                EventReaderNoPrivilege.TripleSwipeUnavailable => "TRIPLE_SWIPE_UNAVAILABLE",
                                EventReaderNoPrivilege.ReaderDisabled => "READER_DISABLED",
                                _ => throw new NotImplementedException($"EventReaderExtraInfo does not have a mapping for EventReaderNoPrivilege {noPrivilege}")
                            };
                            break;
                        default:
                            // Extra info is defined only for wrong time zone and no privilege
                            // events. Any other original event throws instead of returning a
                            // notification.
                            throw new NotImplementedException($"EventReaderExtraInfo does not implement original event {originalEvent}");
                    }
                    // DParam is passed through unchanged next to the decoded text.
                    return _notificationFactory.PanelEventNotifications.CreateReaderEventDebugReaderExtraInfoNotification(panelEvent, site, panel, reader, extraInfo, panelEvent.DParam);
                }
                default:
                    // Event codes that no case above handles, such as 24 to 28, go to the shared
                    // unknown-event handler.
                    return HandleUnknownEvent(session, panelEvent, panel, site);
            }
        }
    }
}
