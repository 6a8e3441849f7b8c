/*
 * Base for actions that hold a sequence until a matching trigger arrives or a timeout passes.
 * Derived classes supply the trigger type and a filter built for each execution context. Execution
 * validates the parameters, reads WaitFor as the timeout and passes the tenant, the filter and the
 * timeout to the subscribed trigger manager. A non-null result is stored as the context's last
 * result and returned as success, and a null result yields an error flagged silent.
 * ExecuteCommonChecks gives filters a shared test of event-time drift, partition, site and device.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.DateHelpers;
using Microsoft.Extensions.DependencyInjection;
using static ProtectorNet.Lang.Linking;

namespace ProtectorNet.Linking.Actions
{
    public abstract class WaitForTriggerActionBase : ActionBase, IAction
    {
        /// <summary>
        /// Shared by the DefaultValue attributes and the constructor, so both carry the same
        /// defaults in milliseconds.
        /// </summary>
        public const int Wait_For_Default_Value = 5000;
        public const int Allowed_Drift_Default_Value = 10000;

        private readonly ISubscribedTriggerManager _subscribedTriggerManager;
        private readonly ITimeProvider _timeProvider; 
        public abstract ACETriggerType TriggerType { get; }
        /// <summary>
        /// Called once per execution; the returned predicate is what Listen uses to decide whether
        /// a session, event and trigger match.
        /// </summary>
        protected abstract Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(IActionContext context);

        /// <summary>
        /// Zero, its constructor default, means any site when passed to ExecuteCommonChecks.
        /// </summary>
        [UIHints("foreignkey", "any")]
        [SupportsBinding]
        [ParameterPriority(2)]
        [ActionDescription(nameof(WaitForTrigger_SiteId_Name), nameof(WaitForTrigger_SiteId_Description))]
        public PrimitiveActionVariable<int> SiteId { get; set; }

        /// <summary>
        /// Zero turns off the time window check in ExecuteCommonChecks.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [UIHints("mseconds")]
        [System.ComponentModel.DefaultValue(Allowed_Drift_Default_Value)]
        [ParameterPriority(99)]
        [ActionDescription(nameof(WaitForTrigger_AllowedDrift_Name), nameof(WaitForTrigger_AllowedDrift_Description))]
        public PrimitiveActionVariable<int> AllowedDrift { get; set; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [Range(1, Int32.MaxValue)]
        [UIHints("mseconds")]
        [System.ComponentModel.DefaultValue(Wait_For_Default_Value)]
        [ParameterPriority(98)]
        [ActionDescription(nameof(WaitForTrigger_WaitFor_Name), nameof(WaitForTrigger_WaitFor_Description))]
        public PrimitiveActionVariable<int> WaitFor { get; set; }

        /// <summary>
        /// Does not call ParseParameters, so dictionary values are not applied here;
        /// GetRequiredService throws if either service is not registered.
        /// </summary>
        public WaitForTriggerActionBase(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            _timeProvider = serviceProvider.GetRequiredService<ITimeProvider>();
            _subscribedTriggerManager = serviceProvider.GetRequiredService<ISubscribedTriggerManager>();
            SiteId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, 0);
            AllowedDrift = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, Allowed_Drift_Default_Value);
            WaitFor = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, Wait_For_Default_Value);
        }
        public override ActionExpense Expense => ActionExpense.High;
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => false;
        protected override Func<IActionContext, System.Threading.Tasks.Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters(context);

                int timeout = await WaitFor.GetValue(context);
                
                // The timeout is in milliseconds and at least 1 by its Range attribute; a null
                // result is treated as no matching trigger.
                var result = await _subscribedTriggerManager.Listen(context.TenantId, FilterFunction(context), timeout);

                if (result != null)
                {
                    context.SetLastResult(result);
                    return ActionResult.Success(result);
                }
                else
                {
                    var error = ActionResult.Error(new Exception(Lang.Linking.WaitForTrigger_ErrorNoTriggerReceived));
                    // Running out of time without a trigger is returned as an error result,
                    // flagged ErrorIsSilent, and is not thrown.
                    error.ErrorIsSilent = true;

                    return error;
                }
            };
        }
        /// <summary>
        /// Returns true only when the event time lies within allowedDrift ms of now (checked only
        /// if allowedDrift is non-zero) and the session partition equals partitionId, and when
        /// siteId and deviceId are each zero or equal to the session's site and the target's
        /// device.
        /// </summary>
        protected bool ExecuteCommonChecks(IPanelSession session, IPanelEvent panelEvent, DeviceTriggerBase target, int partitionId, int siteId, int deviceId, int allowedDrift)
        {
            if (allowedDrift != 0)
            {
                // With no event the current time is used, so the window is centered on now and the
                // check passes unless the two clock reads are more than the drift apart.
                DateTimeOffset panelEventTime = panelEvent?.EventDate.ToUniversalTime() ?? _timeProvider.UtcNow();
                DateTimeOffset lowDate = panelEventTime.AddMilliseconds(-1 * allowedDrift);
                // Example: drift 10000 and an event at 12:00:00 UTC give a window from 11:59:50 to
                // 12:00:10, so a check at 12:00:11 returns false.
                DateTimeOffset highDate = panelEventTime.AddMilliseconds(allowedDrift);

                // This DateTime is compared with the DateTimeOffset bounds through the language's
                // implicit DateTime to DateTimeOffset conversion.
                DateTime compareTime = _timeProvider.UtcNow();

                if (compareTime < lowDate || compareTime > highDate)
                {
                    return false;
                }
            }

            //Match the partition
            if (session.PartitionId == partitionId)
            {
                //Match the Site if specified
                if (siteId == 0 || session.SiteId == siteId)
                {
                    //Match the device if Set
                    if (deviceId == 0 || target.DeviceId == deviceId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
