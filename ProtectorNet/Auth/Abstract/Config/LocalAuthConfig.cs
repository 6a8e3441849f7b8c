/*
 * Holds a local password policy and checks candidate passwords against it; ValidatePassword reads
 * the length bounds, requirement flags and prohibited list from this same instance, so changing
 * those properties changes what passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Auth.Abstract.Config
{
  public class LocalAuthConfig
  {
    public bool ValidatePassword(string password)
    {
      if (string.IsNullOrEmpty(password)) return false;

      // Both bounds are inclusive: with the defaults 5 and 255, a 5-character password passes and
      // a 4-character one fails.
      if (password.Length < MinPasswordLength || password.Length > MaxPasswordLength) return false;
      if (PasswordRequirements.HasFlag(PasswordRequirementFlags.Lowercase) && !password.Any(char.IsLower)) return false;
      if (PasswordRequirements.HasFlag(PasswordRequirementFlags.Uppercase) && !password.Any(char.IsUpper)) return false;
      if (PasswordRequirements.HasFlag(PasswordRequirementFlags.Number) && !password.Any(char.IsNumber)) return false;
      // char.IsSymbol matches symbol categories such as + or $, not punctuation like ! or @, so
      // "Abc!1" fails this check.
      if (PasswordRequirements.HasFlag(PasswordRequirementFlags.Symbol) && !password.Any(char.IsSymbol)) return false;
      // Only the lowercased password is compared, so list entries must be stored in lowercase to
      // match.
      if (PasswordRequirements.HasFlag(PasswordRequirementFlags.NoBasic) && ProhibitedPasswords.Contains(password.ToLower())) return false;

     

      return true;

    }
    public bool Enabled { get; set; } = true;
    public int MinPasswordLength { get; set; } = 5;
    public int MaxPasswordLength { get; set; } = 255;
    public PasswordRequirementFlags PasswordRequirements { get; set; } = PasswordRequirementFlags.Lowercase | PasswordRequirementFlags.Uppercase;
    public int PasswordExpiry { get; set; } = 0;
    public int MaxPasswordAttempts { get; set; } = 5;
    public int MaxPasswordAttemptLockoutTime { get; set; } = 10;

    public List<String> ProhibitedPasswords { get; set; } = new List<string>();

  }
}
