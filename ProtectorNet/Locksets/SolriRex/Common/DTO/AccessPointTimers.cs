/*
 * The body of PUT /api/dsr/{dsrId}/accesspoints/{serialNumber}/timers (DsrAccessPointService.EditAccessPointTimers):
 * whether the access point is to be disabled on its DSR.
 */
namespace ProtectorNet.Locksets.SolriRex.Common.DTO
{
    public class AccessPointTimers
    {
        public bool Disabled { get; set; }
    }
}
