/*
 * Property marker attribute with no data; only its presence carries meaning.
 */
using System;

namespace ProtectorNet.ACE.Abstract
{
    [AttributeUsage(AttributeTargets.Property)]
    public class HiddenAttribute : Attribute
    {
        public HiddenAttribute()
        { }
    }
}
