/*
 * Memberless marker attribute that can be placed only on methods.
 */
using System;

namespace ProtectorNet.WebServices {
    [AttributeUsage(AttributeTargets.Method)]
    public class LiceningBlockedGetRequestFilterAttribute : Attribute { }
}
