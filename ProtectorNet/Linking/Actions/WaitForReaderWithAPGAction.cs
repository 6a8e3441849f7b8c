/*
 * Waits for a reader event and accepts it only when its trigger type is in a chosen set and the
 * user fits the chosen access privilege group. The constructor resolves the data manager, creates
 * the three bindable variables, then parses the given parameters. FilterFunction returns an async
 * predicate that reads every variable from the action context each time an event arrives, so bound
 * values are resolved per event.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
  [ActionCategory("Category_Triggers")]
  [ActionDescription("WaitForReaderWithAPG_Name", "WaitForReaderWithAPG_Description")]
  public class WaitForReaderWithAPGAction : WaitForTriggerActionBase, IAction
  {
    /// <summary>
    /// Used only inside the filter, to ask whether the event's user belongs to the group.
    /// </summary>
    private readonly ILinkingDataManager _linkingDataManager;

    /// <summary>
    /// Treated as a flag set: an event passes only if all bits of its trigger type are contained in
    /// it.
    /// </summary>
    [ParameterPriority(7)]
    [UIHints(new string[] { "flag" })]
    [ActionDescription("WaitForReader_State_Name", "WaitForReader_State_Description")]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Lang.Validation))]
    [SupportsBinding]
    public PrimitiveActionVariable<ReaderTriggers> State { get; set; }

    [ActionDescription("WaitForReader_ReaderId_Name", "WaitForReader_ReaderId_Description")]
    [SupportsBinding]
    [UIHints(new string[] { "foreignkey", "any" })]
    [ParameterPriority(5)]
    public PrimitiveActionVariable<int> ReaderId { get; set; }

    /// <summary>
    /// The filter reads 0 as "only events with no user" and any other value as a group the user
    /// must be in.
    /// </summary>
    [ActionDescription("WaitForReaderWithAPG_AccessPrivilegeGroupId_Name", "WaitForReaderWithAPG_AccessPrivilegeGroupId_Description")]
    [SupportsBinding]
    [UIHints(new string[] { "foreignkey" })]
    [ParameterPriority(2)]
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof (Lang.Validation))]
    public PrimitiveActionVariable<int> AccessPrivilegeGroupId { get; set; }

    public override ACETriggerType TriggerType => ACETriggerType.Reader;

    public WaitForReaderWithAPGAction(
      IServiceProvider serviceProvider,
      int customerId,
      int partitionId,
      Dictionary<string, object> parameters)
      : base(serviceProvider, customerId, partitionId, parameters)
    {
      _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
      State = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<ReaderTriggers>>(serviceProvider);
      // Only ReaderId gets an explicit starting value, so it holds 0 unless ParseParameters
      // assigns it.
      ReaderId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider, 0);
      AccessPrivilegeGroupId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
      // Runs last so that the variables it may assign already exist.
      ParseParameters(parameters);
    }

    protected override Func<IPanelSession, IPanelEvent, DeviceTriggerBase, Task<bool>> FilterFunction(
      IActionContext context)
    {
      return async (session, panelEvent, target) =>
      {
        // Other trigger kinds are rejected before any variable is read.
        if (!(target is ReaderTrigger))
          return false;
        int partitionId = context.PartitionId;
        int siteId = await SiteId.GetValue(context);
        int readerId = await ReaderId.GetValue(context);
        int accessPrivilegeGroupId = await AccessPrivilegeGroupId.GetValue(context);
        // The && chain short-circuits, so UserInGroup is only awaited after the common checks and
        // the state test pass. Example: State A|B with trigger A gives (A|B)&A == A and passes;
        // trigger C gives 0, not C, and fails. A user with a group of 0 fails, as does a missing
        // user with a nonzero group.
        return ExecuteCommonChecks(session, panelEvent, target, partitionId, siteId, readerId, await AllowedDrift.GetValue(context)) && (await State.GetValue(context) & ((ReaderTrigger)target).TriggerType) == ((ReaderTrigger)target).TriggerType && (accessPrivilegeGroupId == 0 && !((ReaderTrigger)target).UserId.HasValue || (accessPrivilegeGroupId != 0 && ((ReaderTrigger)target)?.UserId.HasValue == true && await this._linkingDataManager.UserInGroup(context.TenantId, ((ReaderTrigger)target).UserId.Value, accessPrivilegeGroupId)));
      };
    }
  }
}
