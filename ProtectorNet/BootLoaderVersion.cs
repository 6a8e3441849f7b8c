/*
 * Holds a boot loader version decoded from a packed 32-bit value, and builds FirmwareVersion
 * values that serve as comparison bounds. SetValue reads the value as eight hex digits: six date
 * digits, then one byte whose high nibble is the device type and whose low nibble carries the
 * major version and mode. The comparison operators order by date first. They fall back to
 * MajorVersion when the dates are equal or either side holds DateTime.MaxValue.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Data.Helpers;
using ProtectorNet.UDPFirmwareUpdater;
using System;
using System.Globalization;

namespace ProtectorNet {
	public struct BootLoaderVersion {
		public const int MaxMajorVersion = 7;

		public DateTime FirmwareDate;

		public BootLoaderType TypeOfDevice;

		public uint MajorVersion;

		public FirmwareVersion.FirmwareMode Mode;

		public BootLoaderVersion() {
			FirmwareDate = default(DateTime);
			TypeOfDevice = (BootLoaderType)0;
			MajorVersion = 0u;
			Mode = FirmwareVersion.FirmwareMode.Release;
		}

		public BootLoaderVersion(string val) {
			FirmwareDate = default(DateTime);
			TypeOfDevice = (BootLoaderType)0;
			MajorVersion = 0u;
			Mode = FirmwareVersion.FirmwareMode.Release;
			SetValue(val);
		}

		public static FirmwareVersion GetAsMaxVersion(uint majorVersion, FirmwareDeviceType type, FirmwareVersion.FirmwareMode mode) {
			return new FirmwareVersion() {
				FirmwareDate = DateTime.MaxValue,
				MajorVersion = majorVersion,
				Mode = mode,
				TypeOfDevice = type
			};
		}

		public static FirmwareVersion GetVersion(DateTime versionDate, uint majorVersion, FirmwareDeviceType type, FirmwareVersion.FirmwareMode mode) {
			return new FirmwareVersion() {
				FirmwareDate = (versionDate.Kind != DateTimeKind.Utc) ? new DateTime(versionDate.Year, versionDate.Month, versionDate.Day, 0, 0, 0, DateTimeKind.Utc) : versionDate,
				MajorVersion = majorVersion,
				Mode = mode,
				TypeOfDevice = type
			};
		}

		public static FirmwareVersion UnknownMin(FirmwareDeviceType type) {
			return new FirmwareVersion() {
				FirmwareDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc),
				MajorVersion = 0,
				Mode = FirmwareVersion.FirmwareMode.Release,
				TypeOfDevice = type
			};
		}

		public static FirmwareVersion UnknownMax(FirmwareDeviceType type) {
			return new FirmwareVersion() {
				FirmwareDate = new DateTime(2099, 1, 1, 0, 0, 0, DateTimeKind.Utc),
				MajorVersion = 0,
				Mode = FirmwareVersion.FirmwareMode.Release,
				TypeOfDevice = type
			};
		}

		public void SetValue(byte[] data, int startIndex) {
			SetValue(BitConverter.ToInt32(data, startIndex).ToString("X8"));
		}

		public void SetValue(string version) {
			// A string of exactly eight characters is taken as the hex digits themselves. Any
			// other length is parsed as a decimal number and rewritten as eight hex digits:
			// 553850225 becomes "21031571".
			if (version.Length != 8)
				version = Convert.ToUInt32(version).ToString("X8");
			// Example "21031571": year 2021, month 3, day 15, and the last byte 0x71 gives device
			// type 7 and low nibble 1.
			int year = 2000 + int.Parse(version.Substring(0, 2));
			int month = int.Parse(version.Substring(2, 2));
			int day = int.Parse(version.Substring(4, 2));
			FirmwareDate = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);

			Nibble nibble = default(Nibble);

			nibble.values = byte.Parse(version.Substring(6, 2), NumberStyles.HexNumber);

			TypeOfDevice = (BootLoaderType)nibble.GetHighValue();

			int unorganizedVersion = nibble.GetLowValue();

			// A low nibble above seven marks a testing build whose lower three bits are the
			// major version, e.g. 9 gives major 1 and mode Testing; otherwise Mode keeps its
			// prior value.
			if (unorganizedVersion > MaxMajorVersion) {
				MajorVersion = (uint)(unorganizedVersion - (MaxMajorVersion + 1));
				Mode = FirmwareVersion.FirmwareMode.Testing;
			} else {
				MajorVersion = (uint)unorganizedVersion;
			}
		}

		public void SetValue(int version) {
			SetValue(version.ToString("X8"));
		}

		public override bool Equals(object obj) {
			BootLoaderVersion val = (BootLoaderVersion)obj;
			return FirmwareDate == val.FirmwareDate && MajorVersion == val.MajorVersion && Mode == val.Mode && TypeOfDevice == val.TypeOfDevice;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public static bool operator >(BootLoaderVersion left, BootLoaderVersion right) {
			// If either side holds the maximum-date sentinel, dates are ignored and only major
			// versions decide.
			if (left.FirmwareDate == DateTime.MaxValue || right.FirmwareDate == DateTime.MaxValue) {
				return left.MajorVersion > right.MajorVersion;
			}
			if (left.FirmwareDate == right.FirmwareDate) {
				return left.MajorVersion > right.MajorVersion;
			}
			return left.FirmwareDate > right.FirmwareDate;
		}

		public static bool operator <(BootLoaderVersion left, BootLoaderVersion right) {
			if (left.FirmwareDate == DateTime.MaxValue || right.FirmwareDate == DateTime.MaxValue) {
				return left.MajorVersion < right.MajorVersion;
			}
			if (left.FirmwareDate == right.FirmwareDate) {
				return left.MajorVersion < right.MajorVersion;
			}
			return left.FirmwareDate < right.FirmwareDate;
		}

		public override string ToString() {
			// Example: type 7, 15 March 2021, major 1 and mode 0 print as "7.20210315.1.0".
			return $"{(int)TypeOfDevice}.{FirmwareDate:yyyyMMdd}.{MajorVersion}.{(int)Mode}";
		}
	}
}
