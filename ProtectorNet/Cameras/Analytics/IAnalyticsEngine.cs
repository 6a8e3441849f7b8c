/*
 * Contract for detection backends: Start receives the engine configuration, then DetectObjects
 * returns the boxes found in a snapshot.
 */
#region

using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Db.VMS;

#endregion

namespace ProtectorNet.Cameras.Analytics;

public interface IAnalyticsEngine
{
    void Start(AnalyticsEngine engine);
    Task<List<DetectedObject>> DetectObjects(SnapshotResponse snapshot);
}
