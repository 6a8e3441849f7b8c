/*
 * Output on and off states, stored as byte-sized bit flags.
 */
namespace ProtectorNet.Linking.Triggers;

using System;

/// <summary>
/// Output dependencies.
/// </summary>
[Flags]
public enum OutputTriggers : byte
{
	On  = 0x01,
	Off = 0x02
}
