/*
 * Deletes notifications older than a rule-supplied number of days. The constructor resolves the
 * data manager and creates the required DaystoPurge variable before parsing parameters. Execution
 * validates the parameters, resolves the day count and passes it to PurgeNotifications together
 * with the context's tenant and this action's customer. The boolean that call returns picks
 * success or a generic error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;

namespace ProtectorNet.Linking.Actions;

[ActionCategory("Category_General")]
[ActionDescription("PurgeNotifications_Name", "PurgeNotifications_Description")]
public class PurgeNotificationsAction : ActionBase
{
    private readonly ILinkingDataManager _linkingDataManager;

    #region Parameters

    [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
    [ParameterPriority(1)]
    [SupportsBinding]
	[ActionDescription("PurgeNotifications_DaystoPurge_Name", "PurgeNotifications_DaystoPurge_Description")]
    public PrimitiveActionVariable<int> DaystoPurge { get; set; }

    #endregion

    public PurgeNotificationsAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
        : base(serviceProvider, customerId, partitionId, parameters)
    {
        _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
        // Created without a default value; the Required attribute marks it as mandatory.
        DaystoPurge         = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return  async delegate(IActionContext context)
                {
                    await ValidateParameters(context);

                    int daysToPurge     = await DaystoPurge.GetValue(context);

                    // The tenant comes from the running context while the customer is the one
                    // fixed at construction. A false return becomes an error with no detail, and
                    // exceptions thrown by the manager are not caught here.
                    if (await _linkingDataManager.PurgeNotifications(context.TenantId, CustomerId, daysToPurge))
                    {
                        return ActionResult.Success();
                    }
                    return ActionResult.Error(new Exception("Failed to Purge Notifications"));
                };
    }

    public override ActionExpense Expense => ActionExpense.CPU;

    public override bool SupportsFail => true;

    public override bool SupportsTimeout => false;
}
