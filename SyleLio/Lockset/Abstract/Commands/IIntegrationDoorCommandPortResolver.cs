/*
 * Looks up the door-command port registered for a provider name.
 */
namespace ProtectorNet.Lockset.Abstract.Commands;

public interface IIntegrationDoorCommandPortResolver
{
    IIntegrationDoorCommandPort Resolve(string provider);
}
