/*
 * Pairs the validation outcome of adding a mobile credential for a user with the credential
 * itself, which is null when the constructor gets none; both stay read-only after construction.
 */
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.MobileCredentialService
{
    public class AddMobileCredentialForUserResult
    {
        public AddMobileCredentialForUserResult(ValidationResult validationResult, MobileCredential credential = null)
        {
            ValidationResult = validationResult;
            MobileCredential = credential;
        }

        public ValidationResult ValidationResult { get; }

        public MobileCredential MobileCredential { get; }
    }
}
