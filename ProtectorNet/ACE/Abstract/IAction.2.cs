/*
 * Contract for a configurable action that reads its parameters from a dictionary, validates them
 * against a context, exposes the validation results, and converts itself to an executable form.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public interface IAction {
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
