/*
 * Door states are single-bit flags from 0x01 up to 0x4000, so several can be combined. For
 * example, Open | ForcedOpen gives 0x11.
 */
namespace ProtectorNet.Linking.Triggers;

using System;

/// <summary>
/// Door dependencies.
/// </summary>
[Flags]
public enum DoorTriggers : int
{
	Open                = 0x01,
	Closed              = 0x02,
	Unlocked            = 0x04,
	Locked              = 0x08,
	ForcedOpen          = 0x10,
	HeldOpen            = 0x20,
	ExternalMotionOn	= 0x40,
	REXOn				= 0x80,
	ExternalMotionOff	= 0x100,
	REXOff				= 0x200,
	Overridden			= 0x400,
	Resumed				= 0x800,
	CrisisLevel			= 0x1000,
	DoorPreventUnlocking = 0x2000,
    DoorTimeZoneChanged	= 0x4000,
}
