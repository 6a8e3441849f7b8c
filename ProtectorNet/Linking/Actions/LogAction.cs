/*
 * Writes a rule-supplied message to the linking log at a chosen level. The constructor resolves
 * the logging manager and creates the Message and Level variables, and only then parses the raw
 * parameters into them. The execution delegate validates those parameters and resolves both values
 * against the running context. It then hands the message, tagged with this action's customer and
 * partition, to the manager method that matches the level.
 */
using System.ComponentModel;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;

namespace ProtectorNet.Linking.Actions;

using System;
using System.Collections.Generic;

[ActionCategory("Category_General")]
[ActionDescription("Log_Name", "Log_Description")]
public class LogAction : ActionBase
{
    /// <summary>
    /// Resolved with GetRequiredService, so construction fails when no logging manager is
    /// registered.
    /// </summary>
    private readonly ILinkingLoggingManager _loggingManager;

    #region Parameters

    [SupportsBinding]
    [ParameterPriority(1)]
    [DefaultValue(2)]
    [ActionDescription("Log_Level_Name", "Log_Level_Description")]
    public PrimitiveActionVariable<ACELogLevel> Level { get; }

    [ParameterPriority(2)]
    [UIHints("textarea")]
    [ActionDescription("Log_Message_Name", "Log_Message_Description")]
    [ActionPlaceHolder("Log_Message_PlaceHolder")]
    [SupportsBinding]
    public StringActionVariable Message { get; }

    #endregion

    public LogAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
        : base(serviceProvider, customerId, partitionId)
    {
        _loggingManager = serviceProvider.GetRequiredService<ILinkingLoggingManager>();
        Message         = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
        // Info is passed as a constructor argument to the variable, alongside the injected
        // services.
        Level           = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<ACELogLevel>>(serviceProvider, ACELogLevel.Info);

        // Runs last so that both variables it fills already exist; unlike most actions here, the
        // base constructor receives no parameters.
        ParseParameters(parameters);
    }

    protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
    {
        return  async delegate(IActionContext context)
                {
                    await ValidateParameters(context);

                    string message = await Message.GetValue(context);

                    // A level outside these four cases falls through without logging anything, yet
                    // the action still reports success.
                    switch (await Level.GetValue(context))
                    {
                        case ACELogLevel.Debug:
                            await _loggingManager.MessageDebug(context, CustomerId, PartitionId, message);
                            break;
                        case ACELogLevel.Error:
                            await _loggingManager.MessageError(context, CustomerId, PartitionId, message);
                            break;
                        case ACELogLevel.Success:
                            await _loggingManager.MessageSuccess(context, CustomerId, PartitionId, message);
                            break;
                        case ACELogLevel.Info:
                            await _loggingManager.MessageInfo(context, CustomerId, PartitionId, message);
                            break;
                    }

                    return ActionResult.Success();
                };
    }

    /// <summary>
    /// SupportsFail is false to match the delegate, whose only return value is success.
    /// </summary>
    public override bool SupportsFail => false;

    public override ActionExpense Expense => ActionExpense.CPU;

    public override bool SupportsTimeout => false;
}
