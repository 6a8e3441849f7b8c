/*
 * Exception type that carries only a caller-supplied message.
 */
namespace SyleLio.Lockset.Abstract.Exceptions;

public sealed class VendorSiteNotFoundException : Exception
{
    public VendorSiteNotFoundException(string message) : base(message)
    {
    }
}
