/*
 * Commands sent over one connection to a panel server. Panels are named by their integration id
 * string, and partitions, zones and access codes by integer indexes. The connection has its own
 * ConnectionId, which IDSCSessionStore can use to find the session that owns it. Timeout can be
 * set on each connection. Every command is an asynchronous Task, except CloseConnection.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Alarm.Abstract.SignalR;

public interface IDSCConnection
{
    string ConnectionId { get; }
    TimeSpan Timeout { get; set; }


    // Authorization related functions
    Task Authorize(int newId, string publicKey, string secretCipher);
    Task UpdateMasterCode(string integrationId, string masterCode);
    Task DisconnectPanel(string integrationId);

    // Partition/Zone related functions
    Task WritePartitionLabel(string integrationId, int index, string partitionLabel);
    Task WriteZoneLabel(string integrationId, int partitionIndex, int zoneIndex, string zoneLabel);

    Task ArmPartitionAsync(string integrationId, int partitionIndex, AlarmArmState state);
    Task DisarmPartitionAsync(string integrationId, int partitionIndex);
    Task ActivateAlarmAsync(string integrationId, int partitionIndex, ActivateAlarmType type);
    Task SilenceAlarmAsync(string integrationId, int partitionIndex);
    Task ActivateCommandOutputAsync(string integrationId, int partitionIndex, int outputIndex, ToggleState state);
    Task SetDoorChimeStateAsync(string integrationId, int partitionIndex, ToggleState state);

    Task<bool> CanUseKeypad(string integrationId);
    Task KeyPressed(string integrationId, int partitionIndex, AlarmKeypad key);
    Task ResetDuress(string integarionId, int partitionIndex);

    Task BypassZoneAsync(string integrationId, int partitionIndex, int zoneIndex, bool state);
    Task SetZoneBypassEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state);
    Task SetZoneChimeFunctionEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state);

    Task AddAccessCodeAsync(string integrationId, string name, string value);
    /// <summary>
    /// index is the access code's index; partitionIndice lists the partition indexes to assign it
    /// to.
    /// </summary>
    Task AssignAccessCodeAsync(string integrationId, int index, int[] partitionIndice);
    Task UnassignAccessCodeAsync(string integrationId, int index, int[] partitionIndice);
    Task RemoveAccessCodeAsync(string inregtationId, int index);
    Task UpdateAccessCodeAsync(string integrationId, int index, string name, string value);
    Task SetAccessCodeAttributesAsync(string integrationId, int index, AccessCodeAttributes permission);

    /// <summary>
    /// The message calls take no integration id, so they act on the connection as a whole rather
    /// than on one panel.
    /// </summary>
    Task SetMessageACK(Guid messageId);
    Task SendMessage(string message);
    /// <summary>
    /// Takes an integer id and no integration id.
    /// </summary>
    Task RemoveWebServerLink(int id);
    Task RefreshAlarmPartition(string integrationId, int partitionIndex);
    Task RefreshAlarmZone(string integrationId, int partitionIndex, int zoneIndex);

    /// <summary>
    /// Synchronous, unlike every other member, so callers do not await the close.
    /// </summary>
    void CloseConnection();
}
