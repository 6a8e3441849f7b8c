/*
 * Bit flags that combine with OR; for example, Add | Modify is 5.
 */
using System;

namespace ProtectorNet.PanelChangeTracker
{
    [Flags]
    public enum PanelChangeAffectsMethod
    {
        None = 0,
        Add = 1,
        Delete = 2,
        Modify = 4
    }
}
