using System;

namespace ProtectorNet.CommonActors
{
    [Flags]
    public enum SoftwareType
    {
        /// <summary>
        /// TALSATEC is the zero value, so it is the result when no flag is set.
        /// </summary>
        TALSATEC = 0,   
        ODYSSEY
    }
}
