/*
 * Success payload of the ping action: the reply status and the round-trip time in milliseconds.
 */
using System.Net.NetworkInformation;

using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.Linking.Actions;

public class PingActionResult : IActionResult
{
    public IPStatus Status { get; set; }

    public long RoundTripTime { get; set; }
}
