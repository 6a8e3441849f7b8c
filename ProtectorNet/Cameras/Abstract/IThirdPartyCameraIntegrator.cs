/*
 * Integrator with an optional address and credentials, whose AssociatedCameras hides the base list
 * with third-party cameras.
 */
namespace ProtectorNet.Cameras.Abstract;

public interface IThirdPartyCameraIntegrator : ICameraIntegrator
{
    string? Address { get; set; }
    string? Username { get; set; }
    string? Password { get; set; }
    IEnumerable<IThirdPartyCamera> AssociatedCameras { get; }
}
