/*
 * A marker attribute that carries no data.
 */
using System;

namespace ProtectorNet.PanelChangeTracker
{
    /// <summary>
    /// Without an AttributeUsage declaration, it can go on any target, once per element.
    /// </summary>
    public class IgnorePanelChangeAttribute : Attribute
    {
        public IgnorePanelChangeAttribute()
        {

        }
    }
}
