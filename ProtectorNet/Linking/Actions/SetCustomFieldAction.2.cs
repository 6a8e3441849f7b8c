/*
 * Sets one custom field of a user to a string value through the linking data manager. The
 * constructor fetches the required manager, creates the user id, field id and value variables, and
 * parses the parameters. Each run validates and resolves the three values in that order. It turns
 * the manager's boolean answer into success or into a silent error whose message names all three
 * values.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using Microsoft.Extensions.DependencyInjection;
using Enums = ProtectorNet.ACE.Enums;

#endregion

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_User")]
    [ActionDescription("SetCustomField_Name", "SetCustomField_Description")]
    public class SetCustomFieldAction : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;

        public SetCustomFieldAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            // GetRequiredService throws when no manager is registered, so the action cannot be
            // built without one.
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            UserId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            CustomFieldId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            Value = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);


            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);

                int userId = await UserId.GetValue(context);
                int customFieldId = await CustomFieldId.GetValue(context);
                string value = await Value.GetValue(context);

                // Only the tenant from the context reaches the manager, together with the resolved
                // ids and value.
                if (await _linkingDataManager.SetCustomField(context.TenantId, userId, customFieldId, value))
                    return ActionResult.Success();

                // For user 7, field 2 and value "Blue" the message reads "User 7 Failed to set
                // Custom Field 2 with Value Blue"; the resolved value appears in the text as it
                // stands.
                var error = ActionResult.Error(new Exception($"User {userId} Failed to set Custom Field {customFieldId} with Value {value}"));
                // Silent, like the failure of the group removal action.
                error.ErrorIsSilent = true;
                return error;
            });
        }

        #region Action Variables

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1)]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("SetCustomField_UserId_Name", "SetCustomField_UserId_Description")]
        public PrimitiveActionVariable<int> UserId { get; set; }

        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(2)]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("SetCustomField_CustomFieldId_Name", "SetCustomField_CustomFieldId_Description")]
        public PrimitiveActionVariable<int> CustomFieldId { get; set; }

        /// <summary>
        /// Of the three variables, Value is the only one without the Required attribute.
        /// </summary>
        [ParameterPriority(3)]
        [SupportsBinding]
        [ActionDescription("SetCustomField_Value_Name", "SetCustomField_Value_Description")]
        public StringActionVariable Value { get; set; }

        #endregion

        public override ActionExpense Expense => ActionExpense.MEDIUM;

        #region Overrides

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;

        #endregion
    }
}
