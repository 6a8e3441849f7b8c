/*
 * Reads the tracked status of one output and returns its time zone mode and override flag as an
 * action result. The execution function validates parameters, resolves the output id, looks up the
 * device association through the base class FindOutput, and fetches the output's entry as a child
 * of its panel in IStatusTracker by PanelId and DeviceIndex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ActionsLang = ProtectorNet.Lang.LangKeys.Linking;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Holds only the time zone mode and override flag; no on or off state of the output is copied
    /// from the entity.
    /// </summary>
    public class GetOutputStatusActionResult : IActionResult
    {
        public OutputTimeZoneMode? TimeZone { get; set; }

        public bool? Override { get; set; }

        public GetOutputStatusActionResult(OutputStatusEntity result)
        {
            TimeZone = result.TimeZone;
            Override = result.Override;
        }
    }
    [ActionDescription(ActionsLang.GetOutputStatus_Name, ActionsLang.GetOutputStatus_Description)]
    [ActionCategory(ActionsLang.Category_IO)]
    public class GetOutputStatusAction : OutputActionBase
    {
        private readonly IStatusTracker _statusTracker;
        public GetOutputStatusAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _statusTracker = serviceProvider.GetRequiredService<IStatusTracker>();

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                await ValidateParameters(context, true);

                var outputId = await OutputId.GetValue(context);

                var outputSelection = await FindOutput(context, outputId);

                if (outputSelection == null)
                    return ActionResult.Error(new Exception("Output Not Found"));

                // GetChild does not create an entry, and the as cast turns a child of another type
                // into null, so both a missing and a mistyped entry return the same error.
                var status = _statusTracker.GetChild(context.TenantId, StatusEntityCategory.Panel, outputSelection.PanelId, StatusEntityCategory.Output, outputSelection.DeviceIndex) as OutputStatusEntity;

                if (status == null)
                    return ActionResult.Error(new Exception("No Status for Output Found"));

                return ActionResult.Success(new GetOutputStatusActionResult(status));
            };
        }

        /// <summary>
        /// Declares no expense, that failure can be reported, and no timeout support.
        /// </summary>
        public override ActionExpense Expense => ActionExpense.None;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }
}
