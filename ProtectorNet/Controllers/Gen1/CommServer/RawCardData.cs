/*
 * Relays raw card reads from panels to operator connections that subscribed to a panel's reader.
 * Subscriptions are kept per connection. A panel is told to start sending raw card data when its
 * first subscriber arrives and to stop when its last one leaves. A read arrives as one or more
 * unknown-card-format events, whose data words are collected under a tenant, panel and reader key. The
 * read is sent to every matching subscriber when an access-denied event for that reader supplies
 * the site code and card number, or once a second passes with no further word.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.CommServer.Commands;
using ProtectorNet.DateHelpers;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ProtectorNet.Controllers.Gen1.CommServer;

public class RawCardDataSubscription : IRawCardDataSubscription
{
    private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
    private readonly IPanelStateManager _panelStateManager;

    /// <summary>
    /// One subscription per connection id; each connection watches a single panel and reader at a
    /// time.
    /// </summary>
    private readonly ConcurrentDictionary<string, RawCardSubscription> _subscriptions = new();
    /// <summary>
    /// Pending reads, keyed '{tenantId}::{panelId}::{readerId}'. An entry lives from its first data word until
    /// SendRawCard removes it.
    /// </summary>
    private readonly ConcurrentDictionary<string, RawCardRead> _cardReads = new();
    private readonly object _readLock = new();

    public RawCardDataSubscription(IPanelStateManager panelStateManager, IRealtimeNotificationReporter realtimeNotificationReporter)
    {
        _panelStateManager = panelStateManager;
        _realtimeNotificationReporter = realtimeNotificationReporter;
    }

    public async Task Subscribe(Guid tenantId, string connectionId, int panelId, int readerId)
    {
        if (_subscriptions.TryGetValue(connectionId, out var subscription))
        {
            // Moving to another panel stops tracking the old one only when no other connection
            // still watches it.
            if (subscription.PanelId != panelId && _subscriptions.Values.Where(e => e.PanelId == subscription.PanelId && e != subscription).Count() == 0)
                await StopTracking(tenantId, subscription.PanelId);

            // The subscription is changed in place; the dictionary keeps the same object.
            subscription.PanelId = panelId;
            subscription.ReaderId = readerId;

            if (_subscriptions.Values.Where(e => e.PanelId == panelId && e != subscription).Count() == 0)
                await StartTracking(tenantId, panelId);
        }
        else
        {
            // Counted before the new subscription is added, so zero means this connection is the
            // panel's first subscriber.
            if (_subscriptions.Values.Where(e => e.PanelId == panelId).Count() == 0)
                await StartTracking(tenantId, panelId);
            
            _subscriptions.TryAdd(connectionId, new RawCardSubscription()
            {
                TenantId = tenantId,
                ConnectionId = connectionId,
                PanelId = panelId,
                ReaderId = readerId
            });
        }
    }

    public async Task Unsubscribe(string connectionId)
    {
        if (!_subscriptions.TryRemove(connectionId, out var sub))
            return;

        // The subscription is removed first, so a count of zero means the last watcher of that
        // panel has left.
        if (_subscriptions.Values.Where(e => e.PanelId == sub.PanelId).Count() == 0)
            await StopTracking(sub.TenantId, sub.PanelId);
    }

    public async Task<bool> OnUnknownCardFormat(Guid tenantId, IPanelEvent panelEvent, int panelId, int readerId)
    {
        // Events for readers that nobody watches are reported as not handled.
        if (_subscriptions.Values.Where(e => e.PanelId == panelId && e.ReaderId == readerId).Count() == 0)
            return false;

        // A WParam above 255 sets isHigh: that event's DParam is not appended to a pending read,
        // though it still restarts the timer. The low byte of WParam is taken as the bit count, so
        // 0x11A is high and gives 26 bits.
        var isHigh = panelEvent.WParam > 255;

        System.Console.WriteLine("OnUnknownCardFormat IsHigh: {0} Data: {1}", isHigh, panelEvent.DParam.ToString("X8"));

        lock (_readLock)
        if (_cardReads.TryGetValue($"{tenantId}::{panelId}::{readerId}", out var read))
        {
            // Each word is appended as 8 upper-case hex digits; for example, 0x1234 adds
            // '00001234'.
            if (!isHigh)
                read.Data += panelEvent.DParam.ToString("X8");

            // Stop followed by Start restarts the full one-second wait, so the read goes out one
            // second after its last word.
            read.SendTimer.Stop();
            read.SendTimer.Start();
        }
        else
        {
            // A new read always stores the first event's DParam, even when that event is high.
            var newRead = new RawCardRead()
            {
                TenantId = tenantId,
                PanelId = panelId,
                ReaderId = readerId,
                Timestamp = panelEvent.EventDate.UtcDateTime,
                NumOfBits = (panelEvent.WParam & 0xFF),
                Data = panelEvent.DParam.ToString("X8"),
                SendTimer = new Timer(1000)
            };

            // When the timer elapses, the read is sent from the timer's thread; whichever call
            // removes the entry stops and disposes the timer.
            newRead.SendTimer.Elapsed += (object sender, ElapsedEventArgs e) => SendRawCard(newRead).Wait();
            newRead.SendTimer.Start();

            _cardReads.TryAdd($"{tenantId}::{panelId}::{readerId}", newRead);
        }

        return true;
    }

    public async Task<bool> OnAccessDenied(Guid tenantId, IPanelEvent panelEvent, int panelId, int readerId)
    {
        var subs = _subscriptions.Values.Where(e => e.PanelId == panelId && e.ReaderId == readerId);

        if (subs.Count() == 0)
            return false;

        // Without a pending raw read there is nothing to complete, so the denial is not handled
        // here.
        if (!_cardReads.TryGetValue($"{tenantId}::{panelId}::{readerId}", out var read))
            return false;

        // The denial's site code and card number complete the read, which is then sent at once
        // without waiting for the timer.
        read.SiteCode = panelEvent.WParam;
        read.CardNumber = panelEvent.DParam;

        return await SendRawCard(read);
    }

    private async Task<bool> SendRawCard(RawCardRead read)
    {
        // Whichever path removes the entry first, the timer or the access denial, sends the read;
        // the other finds it gone and returns false.
        lock (_readLock)
        {
            if (!_cardReads.TryRemove($"{read.TenantId}::{read.PanelId}::{read.ReaderId}", out var removeMe))
                return false;

            read.SendTimer.Stop();
            read.SendTimer.Dispose();
        }

        var subs = _subscriptions.Values.Where(e => e.TenantId == read.TenantId && e.PanelId == read.PanelId && e.ReaderId == read.ReaderId);

        if (subs.Count() == 0)
            return false;

        foreach (var sub in subs)
            await _realtimeNotificationReporter.SendRawCardRead(sub.ConnectionId, read.PanelId, read.ReaderId,
                                                                read.SiteCode, read.CardNumber, read.Data.TrimStart('0'), read.NumOfBits);

        return true;
    }

    private async Task StartTracking(Guid tenantId, int panelId)
    {
        var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, (uint) panelId);

        if (panel is null)
            return;

        // The panel is addressed by its id cast to uint; a panel the state manager cannot find
        // gets no command.
        await panel.Send(new SendCardRawDataCommand((uint) panelId, true));
    }

    private async Task StopTracking(Guid tenantId, int panelId)
    {
        var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, (uint) panelId);

        if (panel is null)
            return;

        await panel.Send(new SendCardRawDataCommand((uint) panelId, false));
    }
}

public class RawCardSubscription
{
    public Guid TenantId { get; set; }
    public string ConnectionId { get; set; }
    public int PanelId { get; set; }
    public int ReaderId { get; set; }
}

/// <summary>
/// A raw read being assembled from one or more events for one tenant and reader.
/// </summary>
public class RawCardRead
{
    public Guid TenantId { get; set; }
    public DateTime Timestamp { get; set; }
    public int PanelId { get; set; }
    public int ReaderId { get; set; }
    public ushort? SiteCode { get; set; }
    public uint? CardNumber { get; set; }
    public string Data { get; set; }
    public int NumOfBits { get; set; }
    public Timer SendTimer { get; set; }
}
