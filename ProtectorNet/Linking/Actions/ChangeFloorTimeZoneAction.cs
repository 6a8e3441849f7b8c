/*
 * Automation action that assigns a time schedule to a floor through the linking data manager, and
 * is tied to the HOSPITAL feature flag. The constructor resolves the manager and creates the floor
 * and schedule id variables before ParseParameters fills them. When run, it reads both ids from
 * the context and calls ChangeFloorTimeZone with the tenant and the partition. A true reply
 * becomes a success and a false reply becomes a silent error.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using Microsoft.FeatureManagement.Mvc;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Microsoft.FeatureManagement's FeatureGate attribute ties this action to the HOSPITAL vendor
    /// flag.
    /// </summary>
    [ActionCategory("Category_Floor", false)]
    [ActionDescription("ChangeFloorTimeZone_Name", "ChangeFloorTimeZone_Description", false)]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public class ChangeFloorTimeZoneAction : ActionBase, IAction
    {
        #region Fields

        private readonly ILinkingDataManager _linkingDataManager;

        #endregion Fields

        #region Constructors

        public ChangeFloorTimeZoneAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            // Throws during construction if no ILinkingDataManager is registered.
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            FloorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            FloorTimeZoneId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            // Runs after both variables exist, because parsing writes into FloorId and
            // FloorTimeZoneId.
            ParseParameters(parameters);
        }

        #endregion Constructors

        #region Instance Properties

        #region ChangeFloorTimeZoneAction Parameters

        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("ChangeFloorTimeZone_FloorId_Name", "ChangeFloorTimeZone_FloorId_Description", false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1)]
        public PrimitiveActionVariable<int> FloorId { get; set; }

        [ActionDescription("ChangeFloorTimeZone_FloorTimeZoneId_Name", "ChangeFloorTimeZone_FloorTimeZoneId_Description", false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ParameterPriority(2)]
        public PrimitiveActionVariable<int> FloorTimeZoneId { get; set; }

        #endregion

        public override ActionExpense Expense => ActionExpense.Medium;

        public override bool SupportsFail => true;

        public override bool SupportsTimeout => false;

        #endregion Instance Properties

        #region Instance Methods

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                await this.ValidateParameters(context, true);

                int floorId = await FloorId.GetValue(context);
                int floorTimeZoneId = await FloorTimeZoneId.GetValue(context);

                // The tenant is taken from the run-time context and PartitionId from the action.
                // Only the boolean reply decides the outcome.
                var result = await _linkingDataManager.ChangeFloorTimeZone(context.TenantId, this.PartitionId, floorId, floorTimeZoneId);

                if (result)
                    return ActionResult.Success();
                else
                {
                    // A false reply becomes an error result rather than an exception, with a
                    // message such as "Floor 7 Time Zone Not Changed To 2".
                    var actionResult = ActionResult.Error(new Exception($"Floor {floorId} Time Zone Not Changed To {floorTimeZoneId}"));
                    actionResult.ErrorIsSilent = true;  // This is a normal query that occurs when ACTs run that we don't want to alert customer on.
                    return actionResult;
                }
            };
        }

        #endregion Instance Methods
    }
}
