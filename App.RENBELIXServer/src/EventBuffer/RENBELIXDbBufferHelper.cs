/*
 * Buffers alarm-panel events and the web-server link record in a local SQLite file, so that events
 * are kept until the server confirms them. The constructor builds the connection string and
 * creates both tables. AddEventAsync stores each event with its payload serialized to JSON and
 * EventSent set to 0. GetNextEventAsync returns the oldest unsent row and rebuilds the typed
 * payload from its MessageType. A confirmation either flags the row through
 * SetEventSentConfirmation or removes it through DeleteEventAsync. ServerConfig holds the link
 * record, written and read under Id 1, which the SignalR client uses to decide between logging in
 * and registering.
 */
using System.Globalization;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Config.Abstract;

namespace App.RENBELIXServer.EventBuffer;

public class SyncPanel
{
    public BRAVEBEX.RENBELIX_InteractiveSDK.Security.IPartition[] Partitions { get; set; }
}

/// <summary>
/// Target type for SyncPanelStatus payloads when GetNextEventAsync reads them back from the
/// database.
/// </summary>
public class SyncPanelDB
{
    public ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs.RENBELIXAlarmPartition[] Partitions { get; set; }
}

public class DSCAPPanel
{
    public int Id { get; set; }
    public string? IntegrationId { get; set; }
    public string? Name { get; set; }
    public int PartitionId { get; set; }
    public int CustomerId { get; set; }
    public string? TimeZone { get; set; }
    public string? IntegrationAccessCode { get; set; }
    public string? InstallerCode { get; set; }
    public string? MasterCode { get; set; }
}

/// <summary>
/// Row shape of PanelEvents as Dapper maps it by column name. EventId, TenantId and EventTime stay
/// text here and are parsed back into Guid and DateTime in GetNextEventAsync. Message holds the
/// JSON-serialized payload.
/// </summary>
public class DBBufferEvent
{
    public string EventId { get; set; }
    public string TenantId { get; set; }
    public int AlarmPanelId { get; set; }
    public int CustomerId { get; set; }
    public int HCPartitionId { get; set; }
    public string? IntegrationId { get; set; }
    public int MessageType { get; set; }
    public string EventTime { get; set; }
    public string? Message { get; set; }
}

public class RENBELIXDbBufferHelper
{
    /// <summary>
    /// Every method opens its own short-lived connection from this string, so no connection is
    /// shared between calls.
    /// </summary>
    private readonly string _connectionString;
    private readonly ILogger<RENBELIXDbBufferHelper> _logger;
    private readonly IPathLocator _pathLocator;

    public RENBELIXDbBufferHelper(IConfiguration config, ILogger<RENBELIXDbBufferHelper> logger, IPathLocator pathLocator)
    {
        _logger = logger;
        _pathLocator = pathLocator;
        var rootPath = _pathLocator.RENBELIXServicePath;
        // The file sits directly under the service path: a root of R gives
        // "Data Source=R/renbelix.db; Cache=Shared;".
        var path = Path.Combine(rootPath, "renbelix.db");
        _connectionString = "Data Source=" + path + "; Cache=Shared;";
        InitDatabase();
        PerformMigrations();
    }

    /// <summary>
    /// Leaves every field unset, including the connection string and logger.
    /// </summary>
    public RENBELIXDbBufferHelper()
    {
    }

    private async Task InitDatabase()
    {
        try
        {
            // With an empty connection string no table is created and the only effect is a log
            // line.
            if (!string.IsNullOrEmpty(_connectionString))
            {
                using (var connection = new SqliteConnection(_connectionString))
                {
                    await connection.OpenAsync();

                    // Enable WAL mode for better concurrency + fewer locking issues
                    connection.Execute("PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;");

                    // ServerConfig is meant to hold a single link row; Id is TEXT, and
                    // AddOrUpdateServerConfig always writes it with 1.
                    int tableCreateResponse = await connection.ExecuteAsync(@"
                            CREATE TABLE IF NOT EXISTS ServerConfig (
                                Id TEXT PRIMARY KEY,
                                WebServerId NUMBER,
                                PublicKey TEXT,
                                Secret TEXT
                            );
                            ");

                    _logger.LogInformation("ServerConfig Table Created");

                    // EventSent works as a flag: 0 marks a pending event and 1 marks one the
                    // server has confirmed. EventTime is stored as text, so the queue order comes
                    // from comparing strings.
                    int result = await connection.ExecuteAsync(@"
                            CREATE TABLE IF NOT EXISTS PanelEvents (
                                Id TEXT PRIMARY KEY,
                                EventId TEXT,
                                TenantId TEXT,
                                AlarmPanelId NUMBER,
                                CustomerId NUMBER,
                                HCPartitionId NUMBER,
                                IntegrationId TEXT,
                                EventTime TEXT,
                                MessageType NUMBER,
                                Message TEXT,
                                EventSent NUMBER
                            );
                            ");

                    // Seeds the default link row through its own connection once the tables exist.
                    await ResetWebServerLink();
                    _logger.LogInformation("Server Config updated with default value");
                }
            }
            else
            {
                _logger.LogInformation("Connection string is empty");
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the caller sees a completed task whether or not the
            // tables exist.
            _logger.LogError(ex.Message);
        }
    }

    private void PerformMigrations()
    {
    }

    /// <summary>
    /// INSERT OR IGNORE drops, without an error, a row that breaks a table constraint. Every new
    /// row starts with EventSent 0, so GetNextEventAsync will pick it up.
    /// </summary>
    public async Task AddEventAsync<T>(BufferEvent<object> bufferEvent)
    {
        try
        {
            // The payload becomes a JSON string. MessageType later chooses the type it is
            // deserialized into.
            var message = JsonConvert.SerializeObject(bufferEvent.Message);
            using (var connection = new SqliteConnection(_connectionString))
            {
                // EventId and TenantId are written as their ToString text and EventTime as sortable
                // invariant text; GetNextEventAsync reverses this with Guid.Parse and DateTime.Parse.
                await connection.ExecuteAsync(
                    "INSERT OR IGNORE INTO PanelEvents (EventId,TenantId,AlarmPanelId,CustomerId,HCPartitionId,IntegrationId,EventTime,MessageType,Message,EventSent) VALUES (@EventId,@TenantId,@AlarmPanelId,@CustomerId,@HCPartitionId,@IntegrationId,@EventTime,@MessageType,@Message,@EventSent);",
                    new
                    {
                        EventId = bufferEvent.EventId.ToString(),
                        TenantId = bufferEvent.TenantId.ToString(),
                        AlarmPanelId = bufferEvent.AlarmPanelId,
                        CustomerId = bufferEvent.CustomerId,
                        HCPartitionId = bufferEvent.HCPartitionId,
                        IntegrationId = bufferEvent.IntegrationId != null ? bufferEvent.IntegrationId : bufferEvent.IntegrationId,
                        EventTime = bufferEvent.EventTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture),
                        MessageType = (int)bufferEvent.MessageType,
                        Message = message,
                        EventSent = 0
                    }
                );
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Called when the server acknowledges an event with SendAck. A GUID string contains no LIKE
    /// wildcards, so the match works as equality, and because SQLite's LIKE ignores ASCII case, hex
    /// letters match in either case.
    /// </summary>
    public async Task DeleteEventAsync(Guid id)
    {
        try
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                var resposne = await connection.ExecuteAsync(
                    "DELETE FROM PanelEvents WHERE EventId LIKE @Id;",
                    new { Id = id.ToString() });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Inserts a row with WebServerId 0 and empty keys only while ServerConfig has no rows at all.
    /// When a row already exists, the statement changes nothing.
    /// </summary>
    public async Task ResetWebServerLink()
    {
        try
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                await connection.ExecuteAsync(@"
                        INSERT OR IGNORE INTO ServerConfig (Id, WebServerId, PublicKey, Secret)
                        SELECT 1, @WebServerId, @PublicKey, @Secret
                        WHERE (SELECT COUNT(*) FROM ServerConfig) = 0",
                    new
                    {
                        WebServerId = 0,
                        PublicKey = "",
                        Secret = ""
                    }
                );
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// INSERT OR REPLACE on the fixed Id 1 keeps a single link row and overwrites earlier keys. A
    /// null PublicKey or Secret throws at ToString, and the exception is only logged.
    /// </summary>
    public async Task AddOrUpdateServerConfig(RENBELIXServerOptions renbeLixServerOptions)
    {
        try
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                await connection.ExecuteAsync(
                    "INSERT OR REPLACE INTO ServerConfig (Id,WebServerId,PublicKey,Secret) VALUES (1,@WebServerId,@PublicKey,@Secret);",
                    new
                    {
                        WebServerId = renbeLixServerOptions.Id,
                        PublicKey = renbeLixServerOptions.PublicKey.ToString(),
                        Secret = renbeLixServerOptions.Secret.ToString()
                    }
                );
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Flags matching rows as sent, so GetNextEventAsync skips them; the rows stay in the table.
    /// </summary>
    public async Task SetEventSentConfirmation(string id)
    {
        try
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                await connection.ExecuteAsync(
                    "UPDATE PanelEvents Set EventSent = 1 WHERE EventId LIKE @Id;",
                    new { Id = id });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Maps the Id 1 row onto RENBELIXServerOptions and returns null when no such row exists. On an
    /// exception it returns a fresh options object with Id 0 instead, so callers never get an
    /// exception from here.
    /// </summary>
    public async Task<RENBELIXServerOptions> QueryWebServerConfig()
    {
        try
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                return await connection.QueryFirstOrDefaultAsync<RENBELIXServerOptions>("Select * FROM ServerConfig WHERE Id = 1");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            return new RENBELIXServerOptions { Id = 0 };
        }
    }

    /// <summary>
    /// Returns the single oldest unsent event, or null when none is pending or reading fails. It
    /// does not mark the row, so repeated calls return the same event until it is confirmed or
    /// deleted.
    /// </summary>
    public async Task<BufferEvent<object>?> GetNextEventAsync()
    {
        try
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                var response =
                    await connection.QueryFirstOrDefaultAsync<DBBufferEvent>(
                        "SELECT * FROM PanelEvents Where EventSent = 0 ORDER BY EventTime ASC LIMIT 1");
                // A row with an empty EventId counts as no event.
                if (response != null && !string.IsNullOrEmpty(response.EventId))
                {
                    _logger.LogInformation("DB response from query event " + response?.ToString());
                    var payload = response.Message;
                    var jsonSerialize = new object();
                    // The stored MessageType decides the payload type. For example, a row whose
                    // type is UpdatePartitionStatus or UpdateZoneStatus becomes a PartitionState. Any type
                    // not listed falls through to untyped deserialization, which gives Newtonsoft
                    // JSON tokens.
                    if (response.MessageType == (int)BufferEventType.UpdatePanelStatus)
                        jsonSerialize = JsonConvert.DeserializeObject<Dictionary<string, string>>(payload);
                    else if (response.MessageType == (int)BufferEventType.UpdatePartitionStatus ||
                             response.MessageType == (int)BufferEventType.UpdateZoneStatus)
                        jsonSerialize = JsonConvert.DeserializeObject<PartitionState>(payload);
                    else if (response.MessageType == (int)BufferEventType.SyncPanel)
                        jsonSerialize = JsonConvert.DeserializeObject<SyncPanelDB>(payload);
                    else if (response.MessageType == (int)BufferEventType.TriggerAlarmZone)
                        jsonSerialize = JsonConvert.DeserializeObject<APZoneTrigger>(payload);
                    else if (response.MessageType == (int)BufferEventType.TriggerAlarmPartition)
                        jsonSerialize = JsonConvert.DeserializeObject<APPartitionTrigger>(payload);
                    else if (response.MessageType == (int)BufferEventType.TriggerAlarmPanel)
                        jsonSerialize = JsonConvert.DeserializeObject<AlarmPanelTriggers>(payload);
                    else if (response.MessageType == (int)BufferEventType.ProcessEvent)
                        jsonSerialize = JsonConvert.DeserializeObject<ProtectorNet.Alarm.Abstract.AlarmEvent>(payload);
                    else
                        jsonSerialize = JsonConvert.DeserializeObject(payload);
                    // Guid.Parse and DateTime.Parse throw on malformed text; the catch below turns
                    // that into a null result.
                    return new BufferEvent<object>()
                    {
                        EventId = Guid.Parse(response.EventId),
                        TenantId = Guid.Parse(response.TenantId),
                        AlarmPanelId = response.AlarmPanelId,
                        CustomerId = response.CustomerId,
                        HCPartitionId = response.HCPartitionId,
                        IntegrationId = response.IntegrationId,
                        MessageType = (BufferEventType)response.MessageType,
                        EventTime = DateTime.Parse(response.EventTime),
                        Message = jsonSerialize
                    };
                }

                return null;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            return null;
        }
    }
}
