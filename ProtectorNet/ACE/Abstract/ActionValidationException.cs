/*
 * Exception carrying the failed validation results, with a message made by joining their error
 * messages with commas, for example "Name is required,Timeout out of range". The parameterless
 * constructor keeps the default message and an empty error list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ACE.Abstract
{
    public class ActionValidationException : Exception
    {
        public IEnumerable<ValidationResult> ValidationErrors { get; set; }        

        public ActionValidationException()
        {
            ValidationErrors = new List<ValidationResult>();
        }

        public ActionValidationException(params ValidationResult[] validationMessages) : base(string.Join(",", validationMessages.Select(a => a.ErrorMessage)))
        {
            ValidationErrors = validationMessages;
        }

        public ActionValidationException(List<ValidationResult> validationMessages) : base(string.Join(",", validationMessages.Select(a => a.ErrorMessage)))
        {
            ValidationErrors = validationMessages;
        }
    }
}
