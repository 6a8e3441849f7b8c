/*
 * Automation action that assigns a time schedule to a door through the linking data manager. The
 * constructor resolves the manager and creates the door and schedule id variables before
 * ParseParameters fills them. When run, it reads both ids from the context and passes them, with
 * the tenant and the partition, to ChangeDoorTimeZone. A true reply becomes a success and a false
 * reply becomes a silent error.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Door", false)]
    [ActionDescription("ChangeDoorTimeZone_Name", "ChangeDoorTimeZone_Description", false)]
    public class ChangeDoorTimeZoneAction : ActionBase, IAction
    {
        #region Fields

        private readonly ILinkingDataManager _linkingDataManager;

        #endregion Fields

        #region Constructors

        public ChangeDoorTimeZoneAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            // Throws during construction if no ILinkingDataManager is registered.
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();

            DoorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            DoorTimeZoneId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            // Runs last, so DoorId and DoorTimeZoneId already exist to receive the parsed values.
            ParseParameters(parameters);
        }

        #endregion Constructors

        #region Instance Properties

        #region ChangeDoorTimeZoneAction Parameters

        [SupportsBinding]
        [UIHints("foreignkey")]
        [ActionDescription("ChangeDoorTimeZone_DoorId_Name", "ChangeDoorTimeZone_DoorId_Description", false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ParameterPriority(1)]
        public PrimitiveActionVariable<int> DoorId { get; set; }

        [ActionDescription("ChangeDoorTimeZone_DoorTimeZoneId_Name", "ChangeDoorTimeZone_DoorTimeZoneId_Description", false)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ParameterPriority(2)]
        public PrimitiveActionVariable<int> DoorTimeZoneId { get; set; }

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

                int doorId = await DoorId.GetValue(context);
                int doorTimeZoneId = await DoorTimeZoneId.GetValue(context);

                // The tenant comes from the run-time context, while PartitionId is read from the
                // action itself.
                var result = await _linkingDataManager.ChangeDoorTimeZone(context.TenantId, this.PartitionId, doorId, doorTimeZoneId);

                if (result)
                    return ActionResult.Success();
                else
                {
                    // A false reply throws nothing. It becomes an error result whose message names
                    // both ids, for example "Door 12 Time Zone Not Changed To 3".
                    var actionResult = ActionResult.Error(new Exception($"Door {doorId} Time Zone Not Changed To {doorTimeZoneId}"));
                    actionResult.ErrorIsSilent = true;  // This is a normal query that occurs when ACTs run that we don't want to alert customer on.
                    return actionResult;
                }
            };
        }

        #endregion Instance Methods
    }
}
