using ProtectorNet.CommonActors;

namespace ProtectorNet.Licensing;

public interface IServerIdentifier
{
    /// <summary>
    /// Gets a unique identity based on the server this is running on.
    /// </summary>
    ServerIdentity GetIdentity();
}
