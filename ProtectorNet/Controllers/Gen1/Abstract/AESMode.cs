/*
 * Encryption choice with display names; only values 0 and 2 have members, and value 1 has none.
 */
using System.ComponentModel;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum AESMode {
  [Description("No Encryption")] Disabled = 0,
  [Description("256bit AES")] Enabled256Bit = 2
}
