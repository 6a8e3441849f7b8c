/*
 * Counts the items in a collection action variable and returns the number in CountActionResult.
 * The constructor creates the collection variable and parses the parameters. At run time the
 * delegate validates the parameters, reads the collection through the context, and returns an
 * error if it is null or empty. Otherwise it returns the count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription("Count_Name", "Count_Description"), ActionCategory("Category_General")]
    public class CountAction
        : ActionBase, IAction
    {
        public CountAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            Items = ActivatorUtilities.CreateInstance<CollectionActionVariable<object>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await ValidateParameters(context, true);

                var items = await Items.GetValue(context);
                // A null collection and an empty one give the same localized no-items error.
                // Because of this, a successful result always has a Count of at least 1, and zero
                // is never returned.
                if (items == null || !items.Any())
                    return ActionResult.Error(new Exception(ProtectorNet.Lang.Linking.Error_NoItemsFound));

                // The sequence is enumerated once by Any and again by Count. A collection that
                // yields different items on each pass could therefore give a count that differs
                // from what the emptiness check saw.
                return ActionResult.Success(new CountActionResult(items.Count()));
            };
        }

        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;
        /// <summary>
        /// SupportsSuccess is overridden to true here and in the disable trigger action, but not in
        /// the other actions in this set.
        /// </summary>
        public override bool SupportsSuccess => true;

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [ActionDescription("Count_Items_Name", "Count_Items_Description")]
        [UIHints("variableonly")]
        public virtual CollectionActionVariable<object> Items { get; set; }
    }

    public class CountActionResult
        : IActionResult
    {
        public CountActionResult(int count)
        {
            Count = count;
        }

        public CountActionResult() { }

        public int Count { get; set; }
    }
}
