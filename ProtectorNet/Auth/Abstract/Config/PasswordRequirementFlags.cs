/*
 * Bit flags for password rules that combine, e.g. Lowercase|Uppercase = 3.
 */
using System;

namespace ProtectorNet.Auth.Abstract.Config
{
  [Flags]
  public enum PasswordRequirementFlags
  {
    None = 0,
    Lowercase = 1,
    Uppercase = 2,
    Number = 4,
    Symbol = 8,
    NoBasic = 16
  }
}
