/*
 * Carries no data or settings; only its presence on a member counts.
 */
using System;

namespace ProtectorNet.PanelChangeTracker
{
    public class IgnorePanelChangeAttribute : Attribute
    {
        public IgnorePanelChangeAttribute() { }
    }
}
