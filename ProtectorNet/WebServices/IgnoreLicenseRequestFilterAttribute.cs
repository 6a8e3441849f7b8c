/*
 * A marker attribute for methods only, with no data and no behavior of its own.
 */
using System;

namespace ProtectorNet.WebServices;

[AttributeUsage(AttributeTargets.Method)]
public class IgnoreLicenseRequestFilterAttribute : Attribute
{
    public IgnoreLicenseRequestFilterAttribute() : base()
    {
    }
}
