/*
 * Waits for a reader trigger that matches a configured reader, set of trigger states and,
 * optionally, a user. The constructor creates the bindable State, ReaderId and UserId variables
 * and then parses the supplied parameters into them. FilterFunction returns the predicate applied
 * to each panel event and trigger. That predicate rejects non-reader targets, resolves the site,
 * reader and user values, and runs the inherited common checks. It then applies the state mask and
 * finally the user filter.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.Triggers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.ACE.ActionVariables;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory(nameof(Lang.Linking.Category_Triggers))]
    [ActionDescription(nameof(Lang.Linking.WaitForReader_Name), nameof(Lang.Linking.WaitForReader_Description))]
    public class WaitForReaderAction : WaitForTriggerActionBase, IAction
    {
        /// <summary>
        /// Required flag set, with priority 7 above UserId (6) and ReaderId (5); a trigger matches
        /// only when all of its TriggerType bits are set here.
        /// </summary>
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints(UIHintsAttribute.Flag)]
        [ParameterPriority(7)]
        [ActionDescription(nameof(Lang.Linking.WaitForReader_State_Name), nameof(Lang.Linking.WaitForReader_State_Description))]
        public PrimitiveActionVariable<ReaderTriggers> State { get; set; }

        [SupportsBinding]
        [UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.Any)]
        [ParameterPriority(5)]
        [ActionDescription(nameof(Lang.Linking.WaitForReader_ReaderId_Name), nameof(Lang.Linking.WaitForReader_ReaderId_Description))]
        public PrimitiveActionVariable<int> ReaderId { get; set; }

        /// <summary>
        /// Optional user filter: the value 0 accepts any user, and any other value must equal the
        /// trigger's UserId.
        /// </summary>
        [SupportsBinding]
        [UIHints(UIHintsAttribute.ForeignKey, UIHintsAttribute.Any)]
        [ParameterPriority(6)]
        [ActionDescription(nameof(Lang.Linking.WaitForReader_UserId_Name), nameof(Lang.Linking.WaitForReader_UserId_Description))]
        public PrimitiveActionVariable<int> UserId { get; set; }
        public override ACETriggerType TriggerType => ACETriggerType.Reader;


        public WaitForReaderAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object?> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            State = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<ReaderTriggers>>(serviceProvider);
            ReaderId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, 0);
            // Created without an explicit argument, unlike ReaderId, which receives 0.
            UserId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);

            ParseParameters(parameters);
        }

        protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context)
        {
            return async (session, panelEvent, target) =>
            {
                // Other trigger types fail here, so the ReaderTrigger casts below always succeed.
                if (target is not ReaderTrigger) return false;

                int partId = context.PartitionId;
                int siteId = await SiteId.GetValue(context);
                int deviceId = await ReaderId.GetValue(context); 
                // SiteId, ReaderId and UserId are resolved up front, even when a later check
                // rejects the trigger.
                int userId = await UserId.GetValue(context);

                // Checks run in order: common checks, then the state mask, then the user. Example:
                // with UserId 0 any user passes, while with UserId 42 only a trigger whose UserId
                // is 42 passes.
                if (ExecuteCommonChecks(session, panelEvent, target, partId, siteId, deviceId, await AllowedDrift.GetValue(context)))
                    if ((await State.GetValue(context) & ((ReaderTrigger)target).TriggerType) == ((ReaderTrigger)target).TriggerType)
                        if (userId == 0 || ((ReaderTrigger)target).UserId == userId)
                            return true;


                return false;
            };
        }
    }
}
