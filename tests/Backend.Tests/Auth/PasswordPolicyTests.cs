using ProtectorNet.Auth.Abstract.Config;

namespace Backend.Tests.Auth
{
    /// <summary>
    /// A tenant's local password policy, as setting and changing an administrator's password check
    /// it: length bounds, the required kinds of character and the list of basic passwords.
    /// </summary>
    public class PasswordPolicyTests
    {
        [Fact]
        public void PolicyRefusesWhatItsRulesExclude()
        {
            var policy = new LocalAuthConfig
            {
                MinPasswordLength = 8,
                MaxPasswordLength = 16,
                PasswordRequirements = PasswordRequirementFlags.Lowercase | PasswordRequirementFlags.Uppercase
                    | PasswordRequirementFlags.Number | PasswordRequirementFlags.NoBasic,
                ProhibitedPasswords = ["password1"],
            };

            Assert.True(policy.ValidatePassword("Tulip2024x"));
            Assert.False(policy.ValidatePassword("Tul2x"));
            Assert.False(policy.ValidatePassword("Tulip2024xTulip2024x"));
            Assert.False(policy.ValidatePassword("tulip2024x"));
            Assert.False(policy.ValidatePassword("TulipTulip"));
            // The basic list is matched without regard to case.
            Assert.False(policy.ValidatePassword("Password1"));
            Assert.False(policy.ValidatePassword(""));
        }
    }
}
