/*
 * Converts between a 0-based global relay index and a 1-based expander and relay pair, eight
 * relays per expander: global 10 gives (2, 3), and back again.
 */
using System;

namespace ProtectorNet {
	public static class ElevatorHelpers {
		public static Tuple<int, int> ConvertGlobalRelayIndexToLocalIndex(int globalIndex) {
			int expanderIndex = (int) Math.Floor(globalIndex / ((decimal)8)) + 1;
			int localIndex = globalIndex % 8 + 1;

			return new Tuple<int, int>(expanderIndex, localIndex);
		}


		public static int ConvertLocalRelayIndexToGlobalIndex(int expanderIndex, int localIndex) {
			return ((expanderIndex - 1) * 8) + (localIndex -1);
		}
	}

}
