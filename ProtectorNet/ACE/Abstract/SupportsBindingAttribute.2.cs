/*
 * Marker attribute for properties; it carries no data.
 */
using System;

namespace ProtectorNet.ACE.Abstract {
    [AttributeUsage(AttributeTargets.Property)]
    public class SupportsBindingAttribute : Attribute 
    {
        public SupportsBindingAttribute() { }
    }
}
