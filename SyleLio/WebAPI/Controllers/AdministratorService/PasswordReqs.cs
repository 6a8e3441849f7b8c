/*
 * Plain data holder for password rules: minimum and maximum length plus PasswordRequirementFlags
 * bits.
 */
using ProtectorNet.Auth.Abstract.Config;

namespace ProtectorNet.WebAPI.Controllers.AdministratorService
{
    public class PasswordReqs
    {
        public int MinPasswordLength { get; set; }

        public int MaxPasswordLength { get; set; }

        public PasswordRequirementFlags PasswordRequirements { get; set; }
    }
}
