/*
 * Alert trigger states. Acknowledgement is the sole member, with value zero.
 */
namespace ProtectorNet.ACE.Triggers;

using System;

[Flags]
public enum AlertTriggers
{
    Acknowledged = 0x00,
}
