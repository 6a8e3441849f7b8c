/*
 * Where a panel event comes from (the same enum as in the Gen1_DeviceConstants.cs bundle).
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// Selects which event enum decodes the event code. The codes are grouped in numbered ranges
/// (0–7, 10–17, 20–26, 70–75, 100+), with 255 marking bad data.
/// </summary>
public enum EventDeviceType : int
{
    EventDeviceDebugPanel = 0,
    EventDeviceDebugDoor = 1,
    EventDeviceDebugReader = 2,
    EventDeviceDebugUser = 3,
    EventDeviceDebugFlash = 4,
    EventDeviceDebugAperio = 5,
    EventDeviceDebugElevator = 6,
    EventDeviceDebugIO = 7,

    /// <summary>
    /// Card reader debug sources take consecutive values, so 10 + n is reader n for n from 0 to
    /// 7.
    /// </summary>
    EventDeviceDebugCardReader0 = 10,
    EventDeviceDebugCardReader1 = 11,
    EventDeviceDebugCardReader2 = 12,
    EventDeviceDebugCardReader3 = 13,
    EventDeviceDebugCardReader4 = 14,
    EventDeviceDebugCardReader5 = 15,
    EventDeviceDebugCardReader6 = 16,
    EventDeviceDebugCardReader7 = 17,

    EventDeviceDebugDebug = 20,
    EventDevicePanel = 21,
    EventDeviceDoor = 22,
    EventDeviceReader = 23,
    EventDeviceAperio = 24,
    EventDeviceInput = 25,
    EventDeviceRelay = 26,

    EventDeviceFloor = 70,
    EventDeviceDoorReaderOutside = 71,
    EventDeviceDoorReaderInside = 72,
    EventDeviceElevatorReader = 73,
    EventDeviceStandAloneReader = 74,
    EventDeviceInternalCounter = 75,

    EventDeviceSpecial_FloorUnlockedWithCard = 100,
    EventDeviceSpecial_FloorNotAllowedWithCard = 101,
    EventDeviceSpecial_DoorApbNewUserLocation = 110,

    BAD_DATA = 255,
}

