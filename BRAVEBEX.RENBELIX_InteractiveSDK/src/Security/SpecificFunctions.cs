using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
    /// <summary>
    /// Managed implementation of ISpecificFunctions interface
    /// </summary>
    internal class SpecificFunctions : SpecificFunctionsNativeBase, ISpecificFunctions
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="ptrSpecificFunctions">Pointer to native implementation of ISpecificFunctions
        /// interface</param>
        public unsafe SpecificFunctions (RENBELIX_ISpecificFunctions* ptrSpecificFunctions) : base(ptrSpecificFunctions)
		{
		}
    }
}
