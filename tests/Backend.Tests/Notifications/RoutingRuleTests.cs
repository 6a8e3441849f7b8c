/*
 * Rule expressions are parsed with ExpressionHelper's parser, which is built for the notification
 * types it must accept. Parsing both checks the STATE values and yields the condition that a
 * PartitionedNotificationRule carries. A PartitionedRuleProcessor evaluates such rules against
 * notifications built by CreateNotificationContext, with no server running. A routed notification
 * appears in the result's Results and an unrouted one leaves Results empty. One test instead saves
 * a rule in the database and checks that a second server started on that database routes by it
 * without an explicit load.
 */
using Backend.Tests.WebServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;

namespace Backend.Tests.Notifications;

// A routing rule made as the rule controllers make it (082 expression parser, 113 partitioned rule)
// picks the sink for a door-forced notification built by 011's CreateNotificationContext; the web
// server's start loads the rules stored in the tenant's database (Startup's LoadRules).
public class RoutingRuleTests
{
    /// <summary>
    /// The same id is given to each rule and to each Process call, so the rule and the notification
    /// belong to one tenant.
    /// </summary>
    static readonly Guid Tenant = Guid.NewGuid();

    /// <summary>
    /// UseNpgsql only sets a connection string here. Constructing the context opens no connection,
    /// so the parser can be built without a database.
    /// </summary>
    static ProtectorNet.NCE.Expressions.ExpressionParser Parser()
    {
        // Only STATE is used below, so the context is never queried.
        var db = new MainDatabaseContext(new DbContextOptionsBuilder<MainDatabaseContext>().UseNpgsql("Host=127.0.0.1").Options);
        return ExpressionHelper.GetParser(db, new List<string> { StateIds.DOOR_CONTACT_STATE });
    }

    /// <summary>
    /// Door notifications on partition 7 with door 3 attached; 7 is also the partition passed to
    /// the rules below.
    /// </summary>
    static ProtectorNet.CommonActors.IProcessableNotification Door(string value) =>
        new CreateNotificationContext(1, 7, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE)
            .WithStateVal(value).AddDoor(new Door { Id = 3 }).Finalize();

    [Fact]
    public void Door_forced_is_routed_to_the_database_sink_and_closed_is_not()
    {
        // The rule sends matches to the "Database" sink, applies only to DOOR_CONTACT_STATE and is
        // made for partition 7.
        var rule = new PartitionedNotificationRule(Tenant, "1", Parser().Parse("STATE=FORCED_OPEN"), "Database",
            new[] { StateIds.DOOR_CONTACT_STATE }, 7);
        // A LocalTimeProvider and a null logger are all this processor is given, so the routing
        // runs without a host.
        var processor = new PartitionedRuleProcessor(new LocalTimeProvider(), NullLogger<RuleProcessor>.Instance);

        // The lower-case forced_open satisfies STATE=FORCED_OPEN; closed does not.
        var forced = processor.Process(Tenant, new INotificationRule[] { rule }, Door("forced_open"));
        var closed = processor.Process(Tenant, new INotificationRule[] { rule }, Door("closed"));

        // The forced notification gets a route under the sink name in lower case, and that route
        // is not a deny rule. The closed one gets no routes at all.
        Assert.False(forced.Results["database"]["_system"].IsDenyRule);
        Assert.Empty(closed.Results);
    }

    [Fact]
    public void A_rule_value_matches_itself_and_its_colon_form_but_not_a_longer_value()
    {
        var db = new MainDatabaseContext(new DbContextOptionsBuilder<MainDatabaseContext>().UseNpgsql("Host=127.0.0.1").Options);
        // The comma separates allowed values, so the rule accepts either of them.
        var rule = new PartitionedNotificationRule(Tenant, "1", ExpressionHelper.GetParser(db, new List<string> { StateIds.PANEL_STATUS })
            .Parse("STATE=FIRMWARE_UPDATE_MODE,OFFLINE"), "Database", new[] { StateIds.PANEL_STATUS }, 7);
        var processor = new PartitionedRuleProcessor(new LocalTimeProvider(), NullLogger<RuleProcessor>.Instance);
        // Routed passes its arguments as the state values. Two arguments give the colon form, for
        // example OFFLINE:TIMEDOUT. It reports whether any route came back.
        bool Routed(params object[] value) => processor.Process(Tenant, new INotificationRule[] { rule },
            new CreateNotificationContext(1, 7, DateTime.UtcNow, DateTime.Now, StateIds.PANEL_STATUS).WithStateVal(value).AddPanel(new HardwarePanel { Id = 5 }).Finalize()).Results.Count > 0;

        Assert.True(Routed("FIRMWARE_UPDATE_MODE"));
        // Only the first value is compared here; TIMEDOUT after the colon does not stop the match.
        Assert.True(Routed("OFFLINE", "TIMEDOUT"));
        // A value that only begins with an allowed one does not match, so the comparison is on the
        // whole value, not on a prefix.
        Assert.False(Routed("FIRMWARE_UPDATE_MODE_COMPLETE"));
    }

    [Fact]
    public void An_alarm_server_status_notification_keeps_its_alarm_server()
    {
        // AddAlarmServer takes the server id itself, and the finalized notification keeps it on
        // its AlarmServerNotification part.
        var notification = (StoredNotification)new CreateNotificationContext(1, 7, DateTime.UtcNow, DateTime.Now, StateIds.ALARM_SERVER_STATUS)
            .WithStateVal("ONLINE").AddAlarmServer(4).Finalize();
        Assert.Equal(4, notification.AlarmServerNotification?.AlarmServerId);
    }

    [Fact]
    public void A_malformed_rule_expression_is_refused_with_its_message()
    {
        var parser = Parser();
        // A variable with no = and no value is refused with ArgumentException, and its exact
        // message text is asserted.
        Assert.Equal("Expecting STATE to contain 2 values, recieved 1", Assert.Throws<ArgumentException>(() => parser.Parse("STATE")).Message);
        // A value not allowed for STATE under the parser's types raises
        // ArgumentOutOfRangeException; only part of its message is checked.
        Assert.Contains("Invalid value given for variable STATE", Assert.Throws<ArgumentOutOfRangeException>(() => parser.Parse("STATE=MELTED")).Message);
    }

    [Fact]
    public void A_reader_debug_rule_takes_the_dual_card_not_supervisor_value_the_panel_sends()
    {
        var db = new MainDatabaseContext(new DbContextOptionsBuilder<MainDatabaseContext>().UseNpgsql("Host=127.0.0.1").Options);
        // Each parser accepts the STATE values of the types it was built for; here Parse returning
        // non-null is the pass.
        var parser = ExpressionHelper.GetParser(db, new List<string> { StateIds.READER_DEBUG });
        Assert.NotNull(parser.Parse("STATE=DOOR_IS_IN_DUALCARD_NOT_SUPERVISOR"));
        // So does a recording storage error rule, with the storage-full value in its upper-case form.
        Assert.NotNull(ExpressionHelper.GetParser(db, new List<string> { StateIds.RECORDING_STORAGE_ERROR }).Parse("STATE=FULL"));
    }

    [Fact]
    public async Task The_start_loads_the_stored_rules_that_route_the_tenants_notifications()
    {
        // This first server only seeds the database. The rule is saved here but not loaded.
        using var first = new TestWebServer();
        int partitionId;
        using (var db = await first.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
        {
            var partition = new Partition("Main") { Customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" } };
            db!.Add(partition);
            await db.SaveChangesAsync();
            // CustomerId is read after SaveChangesAsync, once the customer saved with the
            // partition has its key.
            partitionId = partition.Id;
            db.Add(new NotificationRule
            {
                CustomerId = partition.CustomerId, PartitionId = partition.Id, DestinationSinkId = "Database", Accept = true,
                Expression = "STATE=FORCED_OPEN", NotificationTypesCSV = StateIds.DOOR_CONTACT_STATE
            });
            await db.SaveChangesAsync();
        }

        // The second server shares the first one's database and gets the rule only from what its
        // own start loads. No LoadRules call follows, unlike in the other server tests.
        using var restarted = new TestWebServer(first.Database);
        var services = restarted.Services;
        await services.GetRequiredService<INotificationProcessor>().Process(Guid.Empty,
            new CreateNotificationContext(1, partitionId, DateTime.UtcNow, DateTime.Now, StateIds.DOOR_CONTACT_STATE).WithStateVal("forced_open").Finalize());

        var stored = 0;
        // Polls up to 300 times, 200 ms apart, until a FORCED_OPEN row appears. The row is stored
        // in upper case although forced_open was sent.
        for (var i = 0; i < 300 && stored == 0; i++, await Task.Delay(200))
        {
            using var db = await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            stored = await db!.StoredNotifications.CountAsync(e => e.StateVal == "FORCED_OPEN");
        }
        // Exactly one row means the notification was stored once.
        Assert.Equal(1, stored);
    }
}
