/*
 * Base for actions: each holds its customer and partition, gets an IActionBinder from the service
 * provider, fills its properties from a parameter dictionary through that binder, checks them
 * against their data-annotation attributes, and turns itself into an executable action using the
 * function a subclass builds. ValidateParameters resolves action-variable properties against a
 * context before checking them, and it replaces ValidationResults, which IsValid reads.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.ActionVariables;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public abstract class ActionBase : IAction
    {
        public abstract bool SupportsTimeout { get; }
        /// <summary>
        /// Zero unless set; nothing here checks it against SupportsTimeout.
        /// </summary>
        public int Timeout { get; set; } = 0;
        public abstract ActionExpense Expense { get; }
        /// <summary>
        /// True when no stored validation result is something other than ValidationResult.Success,
        /// so it reflects the last ValidationParameters run; before any run the list is empty and
        /// this is true.
        /// </summary>
        public bool IsValid => !ValidationResults.Where(a => !(a == ValidationResult.Success)).Any();        

        public IEnumerable<ValidationResult> ValidationResults { get; protected set; }

        public abstract bool SupportsFail { get; }
        /// <summary>
        /// Subclasses that do not override this report success support the same as fail support.
        /// </summary>
        public virtual bool SupportsSuccess => SupportsFail;

        public IActionBinder ActionBinder { get; }

        protected readonly IServiceProvider _serviceProvider;

        public int CustomerId { get; }
        public int PartitionId { get; }

        public ActionBase(IServiceProvider serviceProvider, int customerId, int partitionId)
        {
            CustomerId = customerId;
            PartitionId = partitionId;

            ValidationResults = new List<ValidationResult>();
            _serviceProvider = serviceProvider;
            // GetRequiredService throws if no IActionBinder is registered, so construction fails
            // instead of leaving ActionBinder null.
            ActionBinder = _serviceProvider.GetRequiredService<IActionBinder>();
        }

        public ActionBase(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
        {
            CustomerId = customerId;
            PartitionId = partitionId;

            ValidationResults = new List<ValidationResult>();
            _serviceProvider = serviceProvider;
            ActionBinder = _serviceProvider.GetRequiredService<IActionBinder>();
        }

        public virtual async Task ValidateParameters(IActionContext context, bool throwException = true)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            // Every public property of the runtime type is visited, including the ones declared
            // here; a property with no ValidationAttribute adds no result.
            var p = GetType().GetProperties();

            foreach (PropertyInfo prop in p)
            {
                dynamic val = null;
                // Action-variable properties are resolved against the context, so the attributes
                // check the resolved value rather than the variable object.
                if (prop.PropertyType == typeof(StringActionVariable))
                {
                    val = await ((dynamic)prop.GetValue(this)).GetValue(context);
                }
                else if (prop.PropertyType.IsGenericType && typeof(PrimitiveActionVariable<>) == prop.PropertyType.GetGenericTypeDefinition())
                {
                    val = await ((dynamic)prop.GetValue(this)).GetValue(context);
                }
                else
                {
                    val = prop.GetValue(this);
                }

                var attr = prop.GetCustomAttributes<ValidationAttribute>();
                // Failures are appended to the shared list; the return value is ignored because
                // the list is what gets stored and checked.
                Validator.TryValidateValue(val, new ValidationContext(this) { MemberName = prop.Name }, results, attr);
            }

            // Stored before any throw, so IsValid reflects this run either way.
            ValidationResults = results;
            if (throwException && results.Where(a => !(a == ValidationResult.Success)).Any())
            {
                throw new ActionValidationException(results.Where(a => !(a == ValidationResult.Success)).ToList());
            }
        }

        public IExecutableAction ToExecutable()
        {
            // Each call builds a fresh execution function from the subclass.
            return new ExecutableAction(this, BuildExecutionFunction());
        }

        protected abstract Func<IActionContext, Task<ActionResult>> BuildExecutionFunction();

        public virtual void ParseParameters(Dictionary<string, object> parameterDefs)
        {
            ActionBinder.Bind(this, parameterDefs);
        }
    }
}
