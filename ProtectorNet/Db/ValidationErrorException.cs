/*
 * Exception that carries the ValidationResult entries passed to it; the array may be empty.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db;

public class ValidationErrorException : Exception
{
    public ValidationResult[] ValidationResults { get; set; }

    public ValidationErrorException(params ValidationResult[] validationResults)
    {
        ValidationResults = validationResults;
    }
}
