/*
 * Request for associating a mobile credential; it has no properties, and its Validate always
 * returns an empty sequence, so validating it never reports errors.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebAPI.Controllers.MobileCredentialService
{
    public class AssociateMobileCredentialRequest : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            return Enumerable.Empty<ValidationResult>();
        }
    }
}
