/*
 * Exception for signalling that decryption of data did not succeed.
 */
using System;

namespace ProtectorNet.Controllers {
	public class DecryptionFailedException : Exception {
		public DecryptionFailedException (string message) : base (message) { }
		public DecryptionFailedException () : base () { }
	}
}
