/*
 * Contract for a configurable action. Parameters are parsed from a dictionary and checked with
 * ValidateParameters, and ToExecutable turns the action into an executable step. Capability flags
 * state whether timeout, success and failure handling apply, and IsValid and ValidationResults
 * report the outcome of validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public interface IAction
    {
        bool SupportsTimeout { get; }

        int Timeout { get; set; }

        ActionExpense Expense { get; }

        bool SupportsFail { get; }

        bool SupportsSuccess { get; }

        bool IsValid { get; }

        IEnumerable<ValidationResult> ValidationResults { get; }

        Task ValidateParameters(IActionContext context, bool throwException = true);
        IExecutableAction ToExecutable();

        void ParseParameters(Dictionary<string, object> parameters);
    }
}
