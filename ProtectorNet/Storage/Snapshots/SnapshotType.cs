/*
 * What a stored snapshot belongs to: a camera's thumbnail or a notification's snapshot from a
 * camera or an intercom.
 */
namespace ProtectorNet.Storage.Snapshots;

public enum SnapshotType
{
    CameraThumbnail,
    NotificationCamera,
    NotificationIntercom
}
