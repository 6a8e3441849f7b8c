/*
 * Intercom connectivity and call-progress states, each a separate bit so values can combine.
 */
namespace ProtectorNet.ACE.Triggers;

using System;

[Flags]
public enum IntercomTriggers : int
{
    Offline = 0x01,
    Online = 0x02,
    CallOutbound = 0x04, 
    CallAnswer = 0x08,
    CallDTMF = 0x10, 
    CallHangup = 0x20
}
