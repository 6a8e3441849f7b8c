/*
 * Reads the tracked status of one input and returns it as an action result. After validating
 * parameters, the execution function resolves the input id and looks up the device association
 * through the base class FindInput. It then reads the input's entry as a child of its panel in
 * IStatusTracker, keyed by the association's PanelId and DeviceIndex. A missing association or
 * status gives an error result; otherwise the entity's status, time zone mode and override flag
 * are copied into GetInputStatusActionResult.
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
    public class GetInputStatusActionResult : IActionResult
    {
        public InputStatus? Status { get; set; }

        public InputTimeZoneMode? TimeZone { get; set; }

        public bool? Override { get; set; }
        

        public GetInputStatusActionResult(InputStatusEntity result)
        {
            Status = result.Status;
            TimeZone = result.TimeZone;
            Override = result.Override;
        }
    }
    [ActionDescription(ActionsLang.GetInputStatus_Name, ActionsLang.GetInputStatus_Description)]
    [ActionCategory(ActionsLang.Category_IO)]
    public class GetInputStatusAction : InputActionBase
    {
        private readonly IStatusTracker _statusTracker;
        /// <summary>
        /// ParseParameters runs last, after the base constructor has already created InputId.
        /// </summary>
        public GetInputStatusAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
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

                var inputId = await InputId.GetValue(context);

                var inputSelection = await FindInput(context, inputId);

                if (inputSelection == null)
                    return ActionResult.Error(new Exception("Input Not Found"));

                // Unlike the floor action this uses GetChild only, so an input with no tracked
                // entry is reported as an error instead of being added; the as cast also yields
                // null, and so the same error, when the child is not an InputStatusEntity.
                var status = _statusTracker.GetChild(context.TenantId, StatusEntityCategory.Panel, inputSelection.PanelId, StatusEntityCategory.Input, inputSelection.DeviceIndex) as InputStatusEntity;

                if (status == null)
                    return ActionResult.Error(new Exception("No Status for Input Found"));

                return ActionResult.Success(new GetInputStatusActionResult(status));
            };
        }

        public override ActionExpense Expense => ActionExpense.None;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;
    }
}
