/*
 * Decodes, compares and prints panel firmware versions, each made of a device type, a UTC build
 * date, a major version and a mode. The uint and byte[] overloads of SetValue turn their number
 * into decimal text and hand it to SetValue(string). That method reads an 8-character hex code:
 * three two-digit decimal pairs give the year after 2000, the month and the day, and a final hex
 * byte gives the device type, major version and mode. Null, prefixed or unreadable input falls
 * back to a fixed date with device type 255. The comparison operators order versions by date and
 * then by major version.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.ByteTools;
using System.Globalization;

namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// Firmware Version structure.
/// </summary>
public struct FirmwareVersion
{
	/// <summary>
	/// Gets or sets the 'Mode' used for this particular firmware build version.
	/// </summary>
	public FirmwareMode Mode { get; set; }

	/// <summary>
	/// Firmeware version - Mode.
	/// </summary>
	public enum FirmwareMode : byte
	{
		/// <summary>
		/// Marked version firmware, testing unavailable or disabled.
		/// </summary>
		Release = 0,

		/// <summary>
		/// Marked version firmware used for testing or internal engineering.
		/// </summary>
		Testing = 1
	}

	/// <summary>
	/// Gets or sets the Firmware Device Type.
	/// </summary>
	public FirmwareDeviceType TypeOfDevice { get; set; }

	/// <summary>
	/// Gets or sets of the definitive date of the firmware version.
	/// </summary>
	public DateTime FirmwareDate { get; set; }

	/// <summary>
	/// Gets or sets the bias major portion of the version (mainbly used for testing or pre-release builds).
	/// </summary>
	public uint MajorVersion { get; set; }

	/// <summary>
	/// The maximum testing control number (used when encoding/decoding version numbers from hexidecimal).
	/// </summary>
	public const int MaxMajorVersion = 7;

	/// <summary>
	/// Unique value identifier for unknown minimum firmware version.
	/// </summary>
	/// <param name="type">Firmware Device Type</param>
	/// <returns></returns>
	public static FirmwareVersion UnknownMin(FirmwareDeviceType type)
		=> new FirmwareVersion() { FirmwareDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc), MajorVersion = 0, Mode = FirmwareMode.Release, TypeOfDevice = type };

	/// <summary>
	/// Unique value identifier for unknown maximum firmware version.
	/// </summary>
	/// <param name="type">Firmware Device Type.</param>
	/// <returns>A new instance of <see cref="FirmwareVersion"/> for the maximum version.</returns>
	public static FirmwareVersion UnknownMax(FirmwareDeviceType type)
		=> new FirmwareVersion() { FirmwareDate = new DateTime(2099, 1, 1, 0, 0, 0, DateTimeKind.Utc), MajorVersion = 0, Mode = FirmwareMode.Release, TypeOfDevice = type };

	/// <summary>
	/// Unique value identifier for a maximum version.
	/// </summary>
	/// <param name="majorVersion">The major version.</param>
	/// <param name="type">Firmware Device Type.</param>
	/// <param name="mode">The Mode for this version.</param>
	/// <returns></returns>
	public static FirmwareVersion GetAsMaxVersion(uint majorVersion, FirmwareDeviceType type, FirmwareMode mode)
		=> new FirmwareVersion() { FirmwareDate = DateTime.MaxValue, MajorVersion = majorVersion, Mode = mode, TypeOfDevice = type };

	/// <summary>
	/// Builds a Version / Device / Mode Object
	/// </summary>
	/// <param name="versionDate">The version date (Year, Month, Day).</param>
	/// <param name="majorVersion"> The major version of the build.</param>
	/// <param name="type">Firmware Device Type.</param>
	/// <param name="mode">The Mode for this version.</param>
	/// <returns></returns>
	public static FirmwareVersion GetVersion(DateTime versionDate, uint majorVersion, FirmwareDeviceType type, FirmwareMode mode)
		=> new FirmwareVersion()
		{
			FirmwareDate = versionDate.Kind != DateTimeKind.Utc ? new DateTime(versionDate.Year, versionDate.Month, versionDate.Day, 0, 0, 0, DateTimeKind.Utc) : versionDate,
			MajorVersion = majorVersion, Mode = mode, TypeOfDevice = type
		};

	/// <summary>
	/// Sets the Firmware version number.
	/// </summary>
	/// <param name="data">The data segment to retrieve version as an Int32 (network serialized data)</param>
	/// <param name="startIndex">The start index within the data.</param>
	public void SetValue(byte[] data, int startIndex) => SetValue(BitConverter.ToInt32(data, startIndex).ToString());

	/// <summary>
	/// Sets the firmware version structure using a provided string.
	/// </summary>
	/// <param name="version">A full firmware version string to interpret.</param>
	public void SetValue(string version)
	{
		// Set values....
		if (version == null)
		{
			SetInitialVersion();
		}
		else
		{
			// Any exception from the parsing below lands in the catch and gives the same fallback
			// as null. Examples are non-numeric text, text shorter than 8 characters or an
			// impossible date.
			try
			{
				// Text of exactly 8 characters is taken as hex as it stands. Other text is read as
				// a decimal number and rewritten as uppercase hex, so "587535362" becomes
				// "23051402". A negative number, which the byte[] overload can produce, makes
				// Convert.ToUInt32 throw and ends in the fallback.
				if (version.Length != 8)
					version = Convert.ToUInt32(version).ToString("X");

				// The prefix test runs on the text after any conversion and ignores case, so both
				// "ff..." and "FF..." take the fallback.
				if (version.StartsWith("10", StringComparison.CurrentCultureIgnoreCase) || version.StartsWith("FF", StringComparison.CurrentCultureIgnoreCase))
				{
					SetInitialVersion();
				}
				else
				{
					// The year pair is parsed as decimal, so hex letters here throw. In the
					// example "23051402", "23" gives 2023.
					int year =  2000 + int.Parse(version.Substring(0, 2));
					// The month comes from the pair at index 2, "05" in the example. A value
					// outside 1-12 makes the DateTime constructor below throw.
					int month = int.Parse(version.Substring(2, 2));
					// The day comes from the pair at index 4, "14" in the example, which gives 14
					// May 2023.
					int day = int.Parse(version.Substring(4, 2));

					// Encoded/Decoded bits.
					Nibble e = new Nibble()
					{
						// Last byte.
						values = byte.Parse(version.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)
					};

					// Now let's set our data...
					FirmwareDate = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
					// The last byte, 0x02 in the example, is parsed as hex. The device type is
					// what its GetHighValue returns, and tmp below is what GetLowValue returns.
					TypeOfDevice = (FirmwareDeviceType)e.GetHighValue();

					// Get our remaining bit after the high value is gotten.
					int tmp = e.GetLowValue();

					// is this a release?
					if (tmp > MaxMajorVersion)
					{
						// Above MaxMajorVersion the nibble's top bit marks a testing build and
						// its lower three bits are the major version. For example, tmp 9 gives
						// MajorVersion 1 and Mode Testing.
						MajorVersion = (uint)(tmp - (MaxMajorVersion + 1));
						// When tmp is 7 or less, the else branch sets Mode to Release.
						Mode = FirmwareMode.Testing;
					}
					else
					{
						MajorVersion = (uint)tmp;
						Mode = FirmwareMode.Release;
					}
				}
			}
			catch (Exception)
			{
				SetInitialVersion();
			}
		}
	}

	/// <summary>
	/// Sets our default 'initial' version. All four fields are set, so any values already written
	/// by a failed parse are overwritten.
	/// </summary>
	private void SetInitialVersion()
	{
		FirmwareDate = new DateTime(2000, 4, 1, 0, 0, 0, DateTimeKind.Utc);
		TypeOfDevice = (FirmwareDeviceType)255;
		MajorVersion = 0;
		Mode = FirmwareMode.Release;
	}

	/// <summary>
	/// Sets the Firmware version number.
	/// </summary>
	/// <param name="version">The version to interpret, we strip the MSB of the version.</param>
	public void SetValue(uint version)
	{
		// Bleh, just get rid of MSB & convert to string.
		var s = (version & 0xFF1F3FFF).ToString();

		// Set our values based on string.
		SetValue(s);
	}

	/// <summary>
	/// Determines whether the specified System.Object is equal to the current System.Object.
	/// </summary>
	/// <param name="obj">The System.Object to compare with the current System.Object.</param>
	/// <returns>True if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
	public override bool Equals(object obj)
	{
		// Unboxing throws InvalidCastException when obj is another type and NullReferenceException
		// when obj is null.
		var tmp = (FirmwareVersion)obj;
		// All four fields must match, so two versions with the same date and major version but a
		// different mode or device type are not equal.
		return FirmwareDate == tmp.FirmwareDate && MajorVersion == tmp.MajorVersion &&
			Mode == tmp.Mode && TypeOfDevice == tmp.TypeOfDevice;
	}

	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	/// <returns>A hash code for the current System.Object.</returns>
	public override int GetHashCode() => base.GetHashCode();

	/// <summary>
	/// Determines if the left instance of <see cref="FirmwareVersion"/> is greater than the right instance.
	/// </summary>
	/// <param name="left">The left instance.</param>
	/// <param name="right">The right instance.</param>
	public static bool operator >(FirmwareVersion left, FirmwareVersion right)
	{
		// A DateTime.MaxValue date, as built by GetAsMaxVersion, switches the comparison to
		// MajorVersion alone. GetAsMaxVersion(3, ...) is greater than a 2023 version with
		// MajorVersion 2, but not greater than one with MajorVersion 3.
		if (left.FirmwareDate == DateTime.MaxValue || right.FirmwareDate == DateTime.MaxValue)
			return left.MajorVersion > right.MajorVersion;
		else if (left.FirmwareDate == right.FirmwareDate)
			return left.MajorVersion > right.MajorVersion;

		// When the dates are ordinary and differ, the date decides alone: a 2023 build beats a
		// 2022 build whatever their major versions. Mode and TypeOfDevice never take part in the
		// comparison.
		return left.FirmwareDate > right.FirmwareDate;
	}

	/// <summary>
	/// Determines if the left instance of <see cref="FirmwareVersion"/> is less than the right instance.
	/// </summary>
	/// <param name="left">The left instance.</param>
	/// <param name="right">The right instance.</param>
	public static bool operator <(FirmwareVersion left, FirmwareVersion right)
	{
		// This mirrors operator >, so two versions with the same date and major version are
		// neither less nor greater, even when their modes differ.
		if (left.FirmwareDate == DateTime.MaxValue || right.FirmwareDate == DateTime.MaxValue)
			return left.MajorVersion < right.MajorVersion;
		else if (left.FirmwareDate == right.FirmwareDate)
			return left.MajorVersion < right.MajorVersion;

		// Later dates are greater here as well. The fallback date of 2000-04-01 compares above
		// UnknownMin's 2000-01-01.
		return left.FirmwareDate < right.FirmwareDate;
	}

	/// <summary>
	/// Returns a System.String that represents the current System.Object.
	/// </summary>
	/// <returns>A System.String that represents the current System.Object.</returns>
	public override string ToString() => $"{(int)TypeOfDevice}.{FirmwareDate:yyyyMMdd}.{MajorVersion}.{(byte)Mode}";
}
