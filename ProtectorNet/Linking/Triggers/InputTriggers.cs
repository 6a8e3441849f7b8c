/*
 * Input states stored as byte-sized bit flags. For example, Activated | Shorted equals 0x05.
 */
namespace ProtectorNet.Linking.Triggers;

using System;

/// <summary>
/// Input dependencies.
/// </summary>
[Flags]
public enum InputTriggers : byte
{
    Activated       = 0x01,
	Deactivated     = 0x02,
	Shorted         = 0x04,
	Disconnected    = 0x08
}
