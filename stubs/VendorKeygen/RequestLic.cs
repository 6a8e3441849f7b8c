// Stand-in for the vendor's RequestLic (the second trial-key hash that DeployedLicenseDirector of 051 takes and
// AddDeployedLicensing registers), which the first commit does not hold. It makes no key: GetFKey throws, so
// an FKey that does not match the trial rule gives an expired licence (the director's catch) and no trial is
// ever restarted by it; licensing stays in force.
using System;

namespace ProtectorNet.Licensing.Deployed
{
    public class RequestLic
    {
        public byte[] GetFKey(DateTime installDate) => throw new InvalidOperationException("Invalid Key");
    }
}
