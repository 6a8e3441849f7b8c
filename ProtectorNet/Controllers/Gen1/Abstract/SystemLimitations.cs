/*
 * Fixed limits for the system: license and status timing, reserved site codes, firmware version
 * ranges per device type, client upload sizes and controller capacity counts. Everything is const
 * except the firmware table, a private dictionary that is read only through lookups returning a
 * minimum or maximum FirmwareVersion for a device type. Capacity values are literals, and only
 * PRSDoorModuleLimitatons.MaxDoors is computed, so changing one limit never moves a related one.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;
using System;
using ProtectorNet.CommonActors;
using System.Collections.Generic;
using System.Linq;
public static class SystemLimitations {
  /// <summary>
  /// Like every const here, the value is copied into calling code at compile time, so callers in
  /// other assemblies keep the old value until they are rebuilt.
  /// </summary>
  public const int LicenseGracePeriod = 15; //days

  public const int DEFAULT_STATUS_TIMEOUT_TIME_IN_MINUTES = 2;
  public const int STIDGreenSiteCode = 60001;
  public const int QRCodeSiteCode = 60000;

  public const int ServiceAPIKeyLength = 12;

  public static class FirmwareLimitations {

    /// <summary>
    /// Item1 is the minimum and Item2 the maximum, as the lookups below read them. Nothing writes
    /// to this dictionary after the static initializer.
    /// </summary>
    private static readonly Dictionary<FirmwareDeviceType, Tuple<FirmwareVersion, FirmwareVersion>> firmwareVersion = new()
      {
        {FirmwareDeviceType.APERIO2,
          new Tuple<FirmwareVersion, FirmwareVersion>(
           FirmwareVersion.GetVersion(new DateTime(2014, 5, 22), 3, FirmwareDeviceType.APERIO2, FirmwareVersion.FirmwareMode.Release),
           FirmwareVersion.GetAsMaxVersion(7, FirmwareDeviceType.APERIO2, FirmwareVersion.FirmwareMode.Release)) },
        {FirmwareDeviceType.APERIO4,
          new Tuple<FirmwareVersion, FirmwareVersion>(
           FirmwareVersion.GetVersion(new DateTime(2014, 5, 22), 3, FirmwareDeviceType.APERIO4, FirmwareVersion.FirmwareMode.Release),
           FirmwareVersion.GetAsMaxVersion(7,  FirmwareDeviceType.APERIO4, FirmwareVersion.FirmwareMode.Release)) },
        {FirmwareDeviceType.ODM,
          new Tuple<FirmwareVersion, FirmwareVersion>(
           FirmwareVersion.GetVersion(new DateTime(2014, 5, 22), 3, FirmwareDeviceType.ODM, FirmwareVersion.FirmwareMode.Release),
           FirmwareVersion.GetAsMaxVersion(7, FirmwareDeviceType.ODM, FirmwareVersion.FirmwareMode.Release)) },
        {FirmwareDeviceType.ELEVATOR64,
          new Tuple<FirmwareVersion, FirmwareVersion>(
           FirmwareVersion.GetVersion(new DateTime(2021, 07, 15), 0, FirmwareDeviceType.ELEVATOR64, FirmwareVersion.FirmwareMode.Release),
           FirmwareVersion.GetAsMaxVersion(0, FirmwareDeviceType.ELEVATOR64, FirmwareVersion.FirmwareMode.Release)) },
        {FirmwareDeviceType.PRSMaster,
          new Tuple<FirmwareVersion, FirmwareVersion>(
           FirmwareVersion.GetVersion(new DateTime(2025, 07, 07), 5, FirmwareDeviceType.PRSMaster, FirmwareVersion.FirmwareMode.Release),
           FirmwareVersion.GetAsMaxVersion(7, FirmwareDeviceType.PRSMaster, FirmwareVersion.FirmwareMode.Release)) },
        {FirmwareDeviceType.IO64,
          new Tuple<FirmwareVersion, FirmwareVersion>(
           FirmwareVersion.GetVersion(new DateTime(2025, 06, 18), 0, FirmwareDeviceType.IO64, FirmwareVersion.FirmwareMode.Release),
           FirmwareVersion.GetAsMaxVersion(0, FirmwareDeviceType.IO64, FirmwareVersion.FirmwareMode.Release)) },
      };

    /// <summary>
    /// Scans the entries linearly instead of indexing. For a listed type it returns the same
    /// minimum as MinFirmwareVersionFor, but for an unlisted type it returns
    /// default(FirmwareVersion) instead of UnknownMin.
    /// </summary>
    public static FirmwareVersion FindVersionForPanel(FirmwareDeviceType devType)
      => firmwareVersion.Where(a => a.Key == devType).Select(a => a.Value.Item1).FirstOrDefault();

    /// <summary>
    /// Checking Keys.Contains first keeps an unlisted type from throwing KeyNotFoundException. Such
    /// a type gets FirmwareVersion.UnknownMin instead.
    /// </summary>
    public static FirmwareVersion MinFirmwareVersionFor(FirmwareDeviceType deviceType) {
      if (firmwareVersion.Keys.Contains(deviceType))
        return firmwareVersion[deviceType].Item1;
      else
        return FirmwareVersion.UnknownMin(deviceType);
    }
    /// <summary>
    /// Same two-step lookup, returning Item2, or UnknownMax for a type with no entry.
    /// </summary>
    public static FirmwareVersion MaxFirmwareVersionFor(FirmwareDeviceType deviceType) {
      if (firmwareVersion.Keys.Contains(deviceType))
        return firmwareVersion[deviceType].Item2;
      else
        return FirmwareVersion.UnknownMax(deviceType);
    }
  }

  public static class ClientSideLimitations {
    public const int MaxMapSizeInMb = 5;
    public const int MaxUserProfileSizeInMb = 5;
    public const int MaxImportSizeInMb = 25;
  }

  /// <summary>
  /// Most counts are uint, but MaxSiteCodes, MaxCardMapping and the Partition values are int.
  /// Comparing an int with a uint promotes both to long, and assigning one to the other needs a
  /// cast.
  /// </summary>
  public static class DeviceLimitations {

    //in the data config
    public const uint MaxUserHolidayGroups = 50;
    public const uint MaxDoorHolidayGroups = 8;
    /// <summary>
    /// Eight doors match the eight bits of DoorFlag, Door0 to Door7, and
    /// PRSDoorModuleLimitatons.MaxRealDoors.
    /// </summary>
    public const uint MaxDoorsInaDoorPanel = 8;
    public const uint MaxHolidays = 50;
    public const int MaxSiteCodes = 98;
    public const int MaxCardMapping = 100;

    /// <summary>
    /// The per-door figures multiply out to the door totals: 4 inputs × 8 real doors = 32 =
    /// MaxDoorInputs, and 4 outputs × 8 = 32 = MaxDoorRelays. Those totals are literals, though,
    /// and won't follow an edit.
    /// </summary>
    public static class PRSDoorModuleLimitatons {
      public const uint MaxInputs = 8;
      public const uint MaxOutputs = 8;
      public const uint MaxExpanders = 16;
      public const uint MaxInputsPerDoor = 4;
      public const uint MaxOutputsPerDoor = 4;
      public const uint MaxDoorInputs = 32;
      public const uint MaxDoorRelays = 32;
      public const uint MaxReaders = 8;
      public const uint MaxRealDoors = 8;
      public const uint MaxUnmanagedDoors = 64;
      /// <summary>
      /// 8 real doors plus 64 unmanaged doors gives 72, the one derived value here.
      /// </summary>
      public const uint MaxDoors = MaxRealDoors + MaxUnmanagedDoors;
      /// <summary>
      /// Written as 96 directly, not derived from MaxInputs, MaxExpanders or the door counts.
      /// </summary>
      public const uint MaxTotalInputs = 96;
      public const uint MaxTotalOutputs = 96;
      public const uint MaxActions = 128;
      public const uint MaxUserTimeZones = 255;
    }

    public static class PRSElevatorModuleLimitatons {
      public const uint MaxIOModules = 8;
      public const uint MaxReaders = 4;
      public const uint MaxReadersPerBoard = 2;
    }

    /// <summary>
    /// Shares 8 inputs, 8 outputs and 16 expanders with the PRS door module, but allows 16
    /// unmanaged doors against the door module's 64.
    /// </summary>
    public static class PRSIOModuleLimitatons {
      public const uint MaxInputs = 8;
      public const uint MaxOutputs = 8;
      public const uint MaxExpanders = 16;
      public const uint MaxUnmanagedDoors = 16;
    }

    /// <summary>
    /// Boundary counts are literals. The user figures are two per span plus one (8 → 17, 4 → 9),
    /// and the door figures are two per span minus one (40 → 79, 4 → 7). Changing a span limit
    /// therefore leaves its boundary limit as it is.
    /// </summary>
    public static class ODMV1Limitations {
      public const uint MaxAreas = 254;
      public const uint MaxDoors = 8;
      public const uint MaxReaders = 2;
      public const uint MaxReadersWithMotion = 1;
      public const uint MaxUsers = 100000;
      public const uint MaxUserTimeZones = 255;
      public const uint MaxUserTimeZoneTimeSpans = 8;
      public const uint MaxUserTimeZoneTimeSpanBoundries = 17;
      public const uint MaxUserHolidayTimeZoneTimeSpans = 4;
      public const uint MaxUserHolidayTimeZoneTimeSpanBoundries = 9;
      public const uint MaxDoorTimeZones = 8;
      public const uint MaxDoorTimeZoneTimeSpans = 40;
      public const uint MaxDoorTimeZoneTimeSpanBoundries = 79;
      public const uint MaxDoorHolidayTimeZoneTimeSpans = 4;
      public const uint MaxDoorHolidayTimeZoneTimeSpanBoundries = 7;
      public const uint MaxOneTimeRunTimeZonesPerDoor = 32;

      public const uint MaxInputsPerDoor = 16;
      public const uint MaxRelaysPerDoor = 16;
    }

    /// <summary>
    /// Same literal pattern: floor boundaries are two per span minus one (8 → 15, 4 → 7), and user
    /// boundaries are two per span plus one, matching the ODM_V1 user figures.
    /// </summary>
    public static class ElevatorV1Limitations {
      public const uint MaxElevators = 4;
      public const uint MaxFloors = 64;
      public const uint MaxReaders = 2;
      public const uint MaxFloorTimeZones = 64;
      public const uint MaxFloorTimeZoneTimeSpans = 8;
      public const uint MaxFloorTimeZoneTimeSpanBoundries = 15;
      public const uint MaxFloorHolidayTimeZoneTimeSpans = 4;
      public const uint MaxFloorHolidayTimeZoneTimeSpanBoundries = 7;
      public const uint MaxFloorHolidayGroups = 8;
      public const uint MaxDaysPerFloorHolidayGroup = 50;
      public const uint MaxOneTimeRunTimeZones = 64;
      public const uint MaxExpanders = 8;
      public const uint MaxUsers = 100000;
      public const uint MaxUserTimeZones = 255;
      public const uint MaxUserTimeZoneTimeSpans = 8;
      public const uint MaxUserTimeZoneTimeSpanBoundries = 17;
      public const uint MaxUserHolidayTimeZoneTimeSpans = 4;
      public const uint MaxUserHolidayTimeZoneTimeSpanBoundries = 9;
    }

    public static class IO8Limitations {
      public const uint MaxRelays = 8;
      public const uint MaxInputs = 8;
      public const uint MaxExpanders = 8;
      public const uint MaxInputHolidayTimeZoneTimeSpans = 5;
      public const uint MaxOutputHolidayTimeZoneTimeSpans = 5;
      public const uint MaxOutputTimeZoneTimeSpans = 11;
      public const uint MaxInputTimeZoneTimeSpans = 5;
      public const uint MaxHolidayGroups = 8;
      public const uint MaxHolidays = 50;
      public const uint MaxInputTimeZones = 16;
      public const uint MaxOutputTimeZones = 64;
    }

    /// <summary>
    /// 50 and 255 equal MaxUserHolidayGroups and MaxUserTimeZones, but are typed int rather than
    /// uint.
    /// </summary>
    public static class Partition {
      public const int MaxHolidayGroups = 50;
      public const int MaxTimeZones = 255;
    }
  }
}
