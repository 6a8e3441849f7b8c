namespace ProtectorNet
{
  /// <summary>
  /// Lock state events. Values are sparse and fixed by the lock protocol.
  /// </summary>
  public enum AperioStateEvent
  {
    Restated = 1,
    BatteryFlat = 17, // 0x00000011
    BatteryLow = 18, // 0x00000012
    BatteryOK = 19, // 0x00000013
    DeviceOffline = 20, // 0x00000014
    DeviceOnline = 21, // 0x00000015
    RadioDisturbanceDetected = 22, // 0x00000016
    RatioDisturbanceCleared = 23, // 0x00000017
    WatchDogReset = 65, // 0x00000041
  }
}
