/*
 * A camera as an integrator lists it, with read-only identity and state strings and settable site,
 * preset and resolution text.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public interface ICameraFromIntegrator
    {
        string UniqueId { get; }
        string DisplayName { get; }
        string CameraType { get; }
        string ConnectionState { get; }
        string SiteName { get; set; }
        string SiteUri { get; set; }
        string PresetList { get; set; }
        string Resolution { get; set; }
    }
}
