/*
 * A marker attribute for methods only; it declares no members or logic of its own.
 */
using System;

namespace ProtectorNet.WebServices;

[AttributeUsage(AttributeTargets.Method)]
public class LiceningBlockedGetRequestFilterAttribute : Attribute
{
    public LiceningBlockedGetRequestFilterAttribute() : base()
    {
    }
}
