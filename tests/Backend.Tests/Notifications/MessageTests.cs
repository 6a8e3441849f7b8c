/*
 * Each test starts a TestWebServer and builds notifications with CreateNotificationContext. It
 * finalizes them, casts them to StoredNotification and passes them to
 * MessageGenerator.ConvertToOld with the en-US language, then compares the Message of the result.
 * Device names are not carried on the notification. The first test puts them in the tenant cache
 * under keys made of a device type and an id, and the generator's text shows the cached name where
 * the notification carries that id.
 */
using Backend.Tests.WebServer;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CacheTools;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Notifications;

namespace Backend.Tests.Notifications;

// The message text of floor, alarm-partition, panel-status, reader, input, cover and relay notifications in
// the state values their producers send (046 ElevatorNotifications, the alarm bridge, 046 CommServerNotificationFactory
// and PanelEventNotificationFactory): MessageGenerator's dispatcher picks the handler that reads that form.
public class MessageTests
{
    [Fact]
    public async Task Floor_and_alarm_partition_notifications_read_the_values_their_producers_send()
    {
        using var server = new TestWebServer();
        var services = server.Services;
        var cache = services.GetRequiredService<ITenantCacheClient>();
        // Keys pair a type with an id attached below: elevator 7, floor 3, panel 5, reader 4,
        // input 6 and relay 8. So Elevator::7 turns elevator 7 into "Lift A". The five-minute
        // lifetime outlasts the test.
        cache.Set(Guid.Empty, "Elevator::7", "Lift A", TimeSpan.FromMinutes(5));
        cache.Set(Guid.Empty, "Floor::3", "Lobby", TimeSpan.FromMinutes(5));
        cache.Set(Guid.Empty, "Panel::5", "Front panel", TimeSpan.FromMinutes(5));
        cache.Set(Guid.Empty, "Reader::4", "Lobby reader", TimeSpan.FromMinutes(5));
        cache.Set(Guid.Empty, "Input::6", "Aux 1", TimeSpan.FromMinutes(5));
        cache.Set(Guid.Empty, "Relay::8", "Relay 1", TimeSpan.FromMinutes(5));
        var generator = services.GetRequiredService<MessageGenerator>();

        // Builds one notification of the given type and state value, lets add attach its devices,
        // and returns only the converted message text. Both of its times are taken at the moment
        // of the call, one UTC and one local.
        async Task<string> Message(string type, string value, Func<CreateNotificationContext, CreateNotificationContext> add) =>
            (await generator.ConvertToOld(Guid.Empty, (StoredNotification)add(new CreateNotificationContext(1, 1, DateTime.UtcNow, DateTime.Now, type)
                .WithStateVal(value)).Finalize(), "en-US")).Message;
        // Both floor cases attach elevator 7 and floor 3. The override text names both, while the
        // lock text names only the elevator.
        var floor = (CreateNotificationContext c) => c.AddFloor(new Elevator { Id = 7 }, new Floor { Id = 3 });

        Assert.Equal("Lift A Lobby TimeZone mode changed to Override disabled.", await Message(StateIds.FLOOR_OVERRIDE_STATE, "RESUMED", floor));
        Assert.Equal("Lift A floor permitted without card", await Message(StateIds.FLOOR_LOCK_STATE, "UNLOCKED_WITHOUT_CARD", floor));
        Assert.Equal("Partition not ready", await Message(StateIds.ALARM_PARTITION_READY_STATE, "NOT_READY", c => c.AddAlarmPartition(new AlarmPartition { Id = 2 })));
        // This value ends in a colon; the assertion fixes the text the generator returns for it
        // exactly as sent.
        Assert.Equal("Partition armed", await Message(StateIds.ALARM_PARTITION_ARM_STATE, "DISARMED:", c => c.AddAlarmPartition(new AlarmPartition { Id = 2 })));
        // The part after the colon changes the text: the parentheses hold a timeout reason here
        // instead of the panel id (5) shown in the other panel messages.
        Assert.Equal("Front panel (TCP Comm Server timed out) in group 1 has logged out from the configuration project. Communication stopped.",
            await Message(StateIds.PANEL_STATUS, "OFFLINE:TIMEDOUT", c => c.AddPanel(new HardwarePanel { Id = 5 })));
        Assert.Equal("Front panel (5) in group 1 Lobby reader keypad is blocked.",
            await Message(StateIds.READER_STATUS, "KEYPAD_BLOCKED", c => c.AddPanel(new HardwarePanel { Id = 5 }).AddReader(new Reader { Id = 4 })));
        // The input and cover messages are compared as one array, so a failure shows both texts at
        // once.
        Assert.Equal(new[] { "Front panel (5) in group 1 Aux 1 # state. New state is On.", "Front panel (5) in group 1 cover open." },
            new[] { await Message(StateIds.INPUT_STATE, "ON", c => c.AddPanel(new HardwarePanel { Id = 5 }).AddInput(new PanelInputConfiguration { Id = 6 })),
                await Message(StateIds.PANEL_COVER, "OPEN", c => c.AddPanel(new HardwarePanel { Id = 5 })) });
        Assert.Equal("Front panel (5) in group 1. The Relay 1 #On TimeZone Mode changed to Standard TimeZone.",
            await Message(StateIds.OUTPUT_TZ_STATE, "SCHEDULE:ON", c => c.AddPanel(new HardwarePanel { Id = 5 }).AddOutput(new PanelRelayConfiguration { Id = 8 })));
    }

    [Fact]
    public async Task A_panel_error_that_is_not_an_unknown_event_gives_no_message_and_no_error()
    {
        using var server = new TestWebServer();
        var notification = (StoredNotification)new CreateNotificationContext(1, 1, DateTime.UtcNow, DateTime.Now, StateIds.PANEL_ERROR)
            .WithStateVal("PANEL_DATABASE_MISMATCH").AddPanel(new HardwarePanel { Id = 5 }).Finalize();
        // ConvertToOld still returns a record for this notification; only its Message is null.
        Assert.Null((await server.Services.GetRequiredService<MessageGenerator>().ConvertToOld(Guid.Empty, notification, "en-US")).Message);
    }
}
