/*
 * A DW Spectrum camera as DWSpectrumActions reads it from the tenant's database (DatabaseUtilities.GetCameraAsync): the
 * camera, its integrator (address and credentials), the server address requests are sent to, and the integrator's
 * time zone that recording times are given in.
 */
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Cameras.DW
{
    public class IntegratedCamera
    {
        public ThirdPartyCamera Camera { get; set; }
        public IThirdPartyCameraIntegrator Integrator { get; set; }
        public string ServiceUrl { get; set; }
        public string TimeZone { get; set; }
    }
}
