using System;
using System.Linq;

namespace ProtectorNet
{
    public static class ElevatorHelpers
    {     
        /// <summary>
        /// Converts a global floor index to a tuple representing Expander ID (1 based) and floor index (1 based)
        /// Since the floor numbers are coming from the Elevator API they are assumed to be 1 based.
        /// </summary>
        /// <param name="globalIndex">0 based floor index (floor index - 1).</param>
        /// <returns></returns>
        public static Tuple<int, int> ConvertGlobalRelayIndexToLocalIndex(int globalIndex)
        {

            int expanderIndex = (int)Math.Floor((decimal)globalIndex / 8) + 1;
            int localRelayIndex = (globalIndex % 8) + 1 ;

            return new Tuple<int, int>(expanderIndex, localRelayIndex);
        }

        /// <summary>
        /// Inverse of the above: expander 2, relay 1 gives 8.
        /// </summary>
        public static int ConvertLocalRelayIndexToGlobalIndex(int expanderIndex, int localIndex)
        {
            return ((expanderIndex - 1) * 8) + (localIndex - 1);
        }
    }
}
