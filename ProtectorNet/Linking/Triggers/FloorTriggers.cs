/*
 * Floor states stored in a byte: unlock and time-zone change.
 */
namespace ProtectorNet.Linking.Triggers;

using System;

[Flags]
public enum FloorTriggers : byte
{
	Unlocked = 0x01,
	FloorTimeZoneChanged = 0x02
}
