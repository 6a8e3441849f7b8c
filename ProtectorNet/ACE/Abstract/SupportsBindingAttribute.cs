/*
 * Marker attribute for properties that carries no data, so only its presence counts.
 */
using System;
namespace ProtectorNet.ACE.Abstract
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SupportsBindingAttribute : Attribute
    {
        public SupportsBindingAttribute()
        {

        }

    }

}
