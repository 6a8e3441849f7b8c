/*
 * Turns a bound collection into one branching result per element, each holding the element and its
 * zero-based position. The constructor creates the collection variable through dependency
 * injection before it parses the incoming parameters. At run time the execution function validates
 * parameters, resolves the collection against the context and fails on a null or empty collection.
 * Otherwise it returns a success that branches over the per-element results.
 */
#region Using

using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

#endregion

#pragma warning disable 1591

namespace ProtectorNet.Linking.Actions
{
    [ActionDescription(nameof(Lang.Linking.Each_Name), nameof(Lang.Linking.Each_Description))]
    [ActionCategory(nameof(Lang.Linking.Category_General))]
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    public class EachAction : ActionBase, IAction
    {
        public EachAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object?>? parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            // Items is assigned before ParseParameters runs, so parsing never meets a null Items
            // property.
            Items = ActivatorUtilities.CreateInstance<CollectionActionVariable<object>>(serviceProvider);
            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                await ValidateParameters(context, true);

                var itemsRef = await Items!.GetValue(context);

                // A null collection and an empty collection both end in an error result, never in
                // a success with zero branches.
                if (itemsRef == null || !itemsRef.Any())
                {
                    return ActionResult.Error(new Exception(Lang.Linking.Error_NoItemsFound));
                }

                var results = new List<IActionResult>();
                var index = 0;

                // The index follows enumeration order, so a three-element collection yields
                // results with Index 0, 1 and 2.
                foreach (var item in itemsRef)
                {
                    results.Add(new EachActionResult()
                    {
                        Item = item,
                        Index = index
                    });
                    index++;
                }

                // The whole array goes to SuccessWithBranching, one entry per element of the
                // collection.
                return ActionResult.SuccessWithBranching(results.ToArray());
            };
        }
        public override ActionExpense Expense => ActionExpense.Free;
        /// <summary>
        /// Failure is reported because the empty or null collection case above returns an error.
        /// </summary>
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;
        public override bool SupportsSuccess => true;

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [ActionDescription(nameof(Lang.Linking.Each_Items_Name), nameof(Lang.Linking.Each_Items_Description))]
        public virtual CollectionActionVariable<object>? Items { get; set; }
    }

    /// <summary>
    /// The parameterless constructor is the one the execution function uses, setting both
    /// properties through an object initializer.
    /// </summary>
    public class EachActionResult : IActionResult
    {
        public EachActionResult(int index, object item)
        {
            Item = item;
            Index = index;
        }
        public EachActionResult()
        {
        }

        public object? Item { get; set; }

        public int Index { get; set; }
    }
}
