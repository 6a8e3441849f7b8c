/*
 * Describes a camera as an integrator reports it, with read-only identity and state and settable
 * site, preset and resolution strings.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public interface ICameraFromIntegrator
    {
        string UniqueId { get; }
        string DisplayName { get;  }
        string CameraType { get;  }
        string ConnectionState { get;  }
        string SiteName { get; set; }
        string SiteUri { get; set; }
        string PresetList { get; set; }
        string Resolution { get; set; }
    }
}
