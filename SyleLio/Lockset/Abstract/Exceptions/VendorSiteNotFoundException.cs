/*
 * Exception type that carries only a caller-supplied message.
 */
namespace ProtectorNet.Lockset.Abstract.Exceptions;

public sealed class VendorSiteNotFoundException : Exception
{
    public VendorSiteNotFoundException(string message) : base(message)
    {
    }
}
