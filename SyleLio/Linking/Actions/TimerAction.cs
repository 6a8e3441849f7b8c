/*
 * Pauses a linking sequence for a configured number of milliseconds and then succeeds. The
 * constructor creates the Delay variable and fills it from the parameter dictionary. Execution
 * validates the parameters and, only when the delay is positive, hands the wait to a delay helper
 * created by the injected factory. The nested interfaces and default factory let the wait be
 * replaced; the default helper wraps Task.Delay.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using static ProtectorNet.Lang.Linking;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory(nameof(Category_General))]
    [ActionDescription(nameof(Timer_Name), nameof(Timer_Description))]
    public class TimerAction : ActionBase, IAction
    {
        private readonly IDelayHelperFactory delayHelperFactory;

        /// <summary>
        /// The Range attribute allows 100 ms up to 86,400,000 ms, which is 24 hours.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [Range(100, 86400000, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRange))]
        [ActionDescription(nameof(Timer_Delay_Name), nameof(Timer_Delay_Description))]
        [UIHints("mseconds")]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        public PrimitiveActionVariable<int> Delay { get; set; }

        /// <summary>
        /// The factory parameter is optional, and null selects the default factory.
        /// </summary>
        public TimerAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters, IDelayHelperFactory delayHelperFactory = null)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            this.delayHelperFactory = delayHelperFactory ?? new DefaultDelayHelperFactory();
            Delay = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, System.Threading.Tasks.Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context);

                // A zero or negative value skips the wait, and the action succeeds at once.
                if (await Delay.GetValue(context) > 0)
                {
                    // The delay is read a second time, so a bound value is evaluated twice;
                    // the wait goes through delayHelperFactory.
                    await delayHelperFactory.Create().WaitFor(await Delay.GetValue(context));
                }

                return ActionResult.Success();
            };
        }
        public override ActionExpense Expense => ActionExpense.High;
        /// <summary>
        /// The execution function has no error path of its own and only returns Success.
        /// </summary>
        public override bool SupportsFail => false;
        public override bool SupportsTimeout => false;



        public interface IDelayHelper
        {
            Task WaitFor(int msTimeout);
        }
        public interface IDelayHelperFactory
        {
            IDelayHelper Create();
        }
        public class DefaultDelayHelperFactory : IDelayHelperFactory
        {
            public IDelayHelper Create()
            {
                return new DelayHelper();
            }
            public class DelayHelper : IDelayHelper
            {
                /// <summary>
                /// Task.Delay throws ArgumentOutOfRangeException for values below -1; the positive
                /// check before the call keeps such values from reaching it.
                /// </summary>
                public Task WaitFor(int msTimeout)
                {
                    return Task.Delay(msTimeout);
                }
            }
        }
    }
}
