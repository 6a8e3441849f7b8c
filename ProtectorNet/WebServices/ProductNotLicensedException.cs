/*
 * An exception type that offers the three usual constructors and adds nothing to Exception.
 */
using System;

namespace ProtectorNet.WebServices;

public class ProductNotLicensedException : Exception
{
    public ProductNotLicensedException() { }
    public ProductNotLicensedException(string message) : base(message) { }
    public ProductNotLicensedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
