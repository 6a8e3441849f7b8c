using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ModelBinder;

/// <summary>
/// Bind throws this when a custom check refuses a value; callers turn ValidationResult into their
/// validation response.
/// </summary>
public class InvalidPropertyValidationException : Exception
{
    public InvalidPropertyValidationException(ValidationResult validationResult)
        : base(validationResult.ErrorMessage)
    {
        ValidationResult = validationResult;
    }

    public ValidationResult ValidationResult { get; }
}
