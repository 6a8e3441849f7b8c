/*
 * Names one stored snapshot: its type and the id its file is stored under. A camera thumbnail is
 * stored under the camera id; a notification snapshot under the notification id and the camera or
 * intercom id, so that the camera and the intercom of one notification keep separate files.
 */
namespace ProtectorNet.Storage.Snapshots;

public record SnapshotKey(SnapshotType Type, string Id)
{
    public static SnapshotKey ForCameraThumbnail(int cameraId) =>
        new(SnapshotType.CameraThumbnail, cameraId.ToString());

    public static SnapshotKey ForNotificationCamera(Guid? notificationId, int? cameraId) =>
        new(SnapshotType.NotificationCamera, $"{notificationId:N}-camera-{cameraId}");

    public static SnapshotKey ForNotificationIntercom(Guid? notificationId, int? intercomId) =>
        new(SnapshotType.NotificationIntercom, $"{notificationId:N}-intercom-{intercomId}");
}
