using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of IVirtualKeypad interface
    /// </summary>
    internal class VirtualKeypad : VirtualKeypadNativeBase, IVirtualKeypad
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrVirtualKeypad">Pointer to native implementation of IVirtualKeypad
        /// interface</param>
        public unsafe VirtualKeypad(RENBELIX_IVirtualKeypad* ptrVirtualKeypad) : base(ptrVirtualKeypad)
		{
		}
    }
}
