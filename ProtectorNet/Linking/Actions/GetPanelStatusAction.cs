/*
 * Reads the tracked status of a panel and returns it as an action result, behind the Gen1PanelAPI
 * feature flag. The constructor creates the PanelId variable before ParseParameters runs. The
 * execution function validates parameters, resolves the panel id, loads the panel through
 * IPanelDataManager and reads the panel's own entry from IStatusTracker by panel.Id with Get, not
 * as a child. A missing panel or status ends with a string error result, and success copies twelve
 * connection, firmware, alarm and power fields into GetPanelStatusActionResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;

using ProtectorNet.Controllers;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Each property is set once from the entity in the constructor; a null entity throws
    /// NullReferenceException there.
    /// </summary>
    public class GetPanelStatusActionResult : IActionResult
    {
        public ConnectionStatus? Connection { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? ConnectionTime { get; set; }
        
        public FirmwareUpdateStatus? FirmwareUpdate { get; set; }
        
        public double? FirmwareUpdatePercent { get; set; }
        
        public TableUpdateStatus? TableUpdate { get; set; }

        public InputStatus? EmergencyAlarm { get; set; }

        public OutputStatus? GlobalBuzzer { get; set; }

        public InputStatus? AlarmArmed { get; set; }

        public SystemPowerStatus? Power { get; set; }

        public BatteryStatus? Battery { get; set; }

        public BatteryChargeMode? BatteryCharge { get; set; }


        public GetPanelStatusActionResult(PanelStatusEntity result)
        {
            Connection = result.Connection;
            StartTime = result.StartTime;
            ConnectionTime = result.ConnectionTime;
            FirmwareUpdate = result.FirmwareUpdate;
            FirmwareUpdatePercent = result.FirmwareUpdatePercent;
            TableUpdate = result.TableUpdate;
            EmergencyAlarm = result.EmergencyAlarm;
            GlobalBuzzer = result.GlobalBuzzer;
            AlarmArmed = result.AlarmArmed;
            Power = result.Power;
            Battery = result.Battery;
            BatteryCharge = result.BatteryCharge;
        }
    }

    [ActionDescription(ActionsLang.GetPanelStatus_Name, ActionsLang.GetPanelStatus_Description)]
    [ActionCategory(ActionsLang.Category_Panel)]
    [FeatureGate(VendorFeatureFlags.Gen1PanelAPI)]
    public class GetPanelStatusAction : ActionBase
    {
        private readonly IPanelDataManager _panelDataManager;
        private readonly IStatusTracker _statusTracker;
        public GetPanelStatusAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _panelDataManager = serviceProvider.GetRequiredService<IPanelDataManager>();
            _statusTracker = serviceProvider.GetRequiredService<IStatusTracker>();
            // PanelId must be created before ParseParameters below, the same order the other
            // actions keep with their base-created id variables.
            PanelId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                await ValidateParameters(context, true);

                var panelId = await PanelId.GetValue(context);

                var panel = await _panelDataManager.FindPanel(context.TenantId, panelId);

                if (panel == null)
                    return ActionResult.Error("No Panel Found");

                // Keyed by panel.Id from the loaded panel, not by the raw parameter, so the status
                // lookup happens only for a panel the data manager found.
                var status = _statusTracker.Get(context.TenantId, StatusEntityCategory.Panel, panel.Id) as PanelStatusEntity;

                // The error text names the panel so the result identifies which panel had no
                // tracked status.
                if (status == null)
                    return ActionResult.Error($"No Status Found for Panel {panel.Name}");

                return ActionResult.Success(new GetPanelStatusActionResult(status));
            };
        }

        /// <summary>
        /// Unlike the door, floor, input and output status actions, this one declares Overhead
        /// expense.
        /// </summary>
        public override ActionExpense Expense => ActionExpense.Overhead;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        [Required(ErrorMessageResourceName = nameof(Lang.Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
        [SupportsBinding]
        [UIHints(UIHints.Foreignkey)]
        [ActionDescription(ActionsLang.DisconnectPanel_PanelId_Name, ActionsLang.DisconnectPanel_PanelId_Description)]
        [ParameterPriority(1)]
        public PrimitiveActionVariable<int> PanelId { get; set; }
    }
}
