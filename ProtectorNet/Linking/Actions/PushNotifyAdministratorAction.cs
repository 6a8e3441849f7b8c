/*
 * Defines an automation action that sends a mobile push notification with a title and message. The
 * notification goes either to one administrator or to every administrator of the tenant. Each run
 * validates its parameters and gets the PushNotifications feature from the SignalR client. It then
 * sends one push per device token, together with the current UTC time as a string. A null
 * administrator id requires that a customer exists for the partition and then sends to all
 * administrator tokens; otherwise only the given administrator's token is used.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Controllers;
using ProtectorNet.Lang;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.Features;
using System;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory( "Category_Network" )]
    [ActionDescription( "PushNotifyAdministrator_Name", "PushNotifyAdministrator_Description" )]
    public class PushNotifyAdministratorAction : ActionBase, IAction
    {
        private readonly ILinkingDataManager _linkingDataManager;
        /// <summary>
        /// SignalR client whose PushNotifications feature does the actual sending.
        /// </summary>
        private readonly ObsidianSignalRClientV2 _obsidianSignalRClientV2;

        public PushNotifyAdministratorAction( IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters )
            : base( serviceProvider, customerId, partitionId, parameters )
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _obsidianSignalRClientV2 = serviceProvider.GetRequiredService< ObsidianSignalRClientV2 >();

            // Only three variables exist here; ParseParameters runs after they are created.
            AdministratorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int?>>( serviceProvider );
            Title = ActivatorUtilities.CreateInstance<StringActionVariable>( serviceProvider );
            Message = ActivatorUtilities.CreateInstance<StringActionVariable>( serviceProvider );

            ParseParameters( parameters );
        }


        /// <summary>
        /// Declared cheap and without fail or timeout support; the only error result is a missing
        /// customer.
        /// </summary>
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => false;
        public override bool SupportsTimeout => false;

        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [ParameterPriority( 1, true )]
        [ActionDescription( "PushNotifyAdministrator_Title_Name", "PushNotifyAdministrator_Title_Description" )]
        [ActionPlaceHolder( "PushNotifyAdministrator_Title_PlaceHolder" )]
        public StringActionVariable Title { get; }

        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [ParameterPriority( 2 )]
        [UIHints( new[] { "textarea" } )]
        [ActionDescription( "PushNotifyAdministrator_Message_Name", "PushNotifyAdministrator_Message_Description" )]
        [ActionPlaceHolder( "PushNotifyAdministrator_Message_PlaceHolder" )]
        public StringActionVariable Message { get; }

        [SupportsBinding]
        [ParameterPriority( 3, true )]
        [UIHints( new[] { "foreignkey", "any" } )]
        [ActionDescription( "PushNotifyAdministrator_AdministratorId_Name", "PushNotifyAdministrator_AdministratorId_Description" )]
        public PrimitiveActionVariable<int?> AdministratorId { get; }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                await ValidateParameters( context, true );

                // The feature is fetched once per run and reused for every token.
                PushNotifications pushNotification = _obsidianSignalRClientV2.GetFeature<PushNotifications>();
                int? adminId = await AdministratorId.GetValue( context );
                if ( adminId == null ) {
                    // The run ends with CustomerNotFound before any push is sent if the partition
                    // has no customer.
                    Customer customer = await _linkingDataManager.FindCustomerByPartition( context.TenantId, context.PartitionId );
                    if ( customer == null )
                        return ActionResult.Error( Validation.CustomerNotFound );

                    // Tokens are fetched per tenant; an empty result sends nothing, and the run
                    // still reports success.
                    var tokens = await _linkingDataManager.GetPushTokensForAllAdmins( context, context.TenantId );
                    foreach ( var token in tokens ) {
                        // Title and Message are resolved again for each token, and the timestamp
                        // is taken separately for each send.
                        await pushNotification.SendPushNotification(
                            token,
                            await Title.GetValue( context ),
                            await Message.GetValue( context ),
                            DateTime.UtcNow.ToString()
                        );
                    }
                }
                else {
                    // The id was non-null in the check above, so GetValueOrDefault returns the
                    // bound id rather than 0.
                    string token = await _linkingDataManager.GetPushTokenForAdmin( context, context.TenantId, ( await AdministratorId.GetValue( context ) ).GetValueOrDefault() );
                    await pushNotification.SendPushNotification(
                        token,
                        await Title.GetValue( context ),
                        await Message.GetValue( context ),
                        DateTime.UtcNow.ToString()
                    );
                }

                return ActionResult.Success();
            };
        }
    }
}
