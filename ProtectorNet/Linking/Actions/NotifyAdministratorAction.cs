/*
 * Defines an automation action that shows a dialog to administrators in real time. The dialog
 * carries a title, a message, an optional camera, a close button, two configurable buttons and,
 * optionally, session variables. Each run validates the bound parameters and builds a JSON payload
 * from the current execution context in BuildContent. It then passes that payload to the realtime
 * notification reporter, either for every administrator of the partition's customer or for one
 * administrator. The constructor creates every action variable before it calls ParseParameters,
 * and the execution function reads all of them again on each run, so bound values are resolved
 * freshly every time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Controllers;
using ProtectorNet.Lang;
using Newtonsoft.Json;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// Network-category action; the strings passed to these attributes are resource keys for the
    /// display name and description, not literal text.
    /// </summary>
    [ActionCategory( "Category_Network" )]
    [ActionDescription( "NotifyAdministrator_Name", "NotifyAdministrator_Description" )]
    public class NotifyAdministratorAction : ActionBase, IAction
    {
        /// <summary>
        /// Used to look up the customer that owns a partition and to load the camera shown in the
        /// dialog.
        /// </summary>
        private readonly ILinkingDataManager _linkingDataManager;
        /// <summary>
        /// Receives the finished JSON payload and sends it to one administrator or to all of them.
        /// </summary>
        private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;

        /// <summary>
        /// Resolves both services, creates one action variable per property, and then parses the
        /// stored parameter dictionary; GetRequiredService throws if either service is not
        /// registered.
        /// </summary>
        public NotifyAdministratorAction( IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters )
            : base( serviceProvider, customerId, partitionId, parameters )
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _realtimeNotificationReporter = serviceProvider.GetRequiredService<IRealtimeNotificationReporter>();

            // ActivatorUtilities builds each variable with its dependencies taken from the
            // container, so the variable types need no parameterless constructor.
            AdministratorId = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< int? > >( serviceProvider );
            CameraId = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< int > >( serviceProvider );
            Title = ActivatorUtilities.CreateInstance< StringActionVariable >( serviceProvider );
            Message = ActivatorUtilities.CreateInstance<StringActionVariable>( serviceProvider );
            Closeable = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< bool > >( serviceProvider );
            CloseButtonActionPlanId = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< int > >( serviceProvider );
            CloseButtonPersistSessionVariables = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< bool > >( serviceProvider );
            Button1Enabled = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< bool > >( serviceProvider );
            Button1CloseOnClick = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< bool > >( serviceProvider );
            Button1Label = ActivatorUtilities.CreateInstance< StringActionVariable >( serviceProvider );
            Button1ActionPlanId = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< int > >( serviceProvider );
            Button1PersistSessionVariables = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< bool > >( serviceProvider );
            Button2Enabled = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< bool > >( serviceProvider );
            Button2CloseOnClick = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< bool > >( serviceProvider );
            Button2Label = ActivatorUtilities.CreateInstance< StringActionVariable >( serviceProvider );
            Button2ActionPlanId = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< int > >( serviceProvider );
            Button2PersistSessionVariables = ActivatorUtilities.CreateInstance< PrimitiveActionVariable< bool > >( serviceProvider );

            // ParseParameters runs last, after every action variable it may set already exists.
            ParseParameters( parameters );
        }


        /// <summary>
        /// Declared cheap, and it reports neither failure nor timeout; the only error result it
        /// returns is a missing customer.
        /// </summary>
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => false;
        public override bool SupportsTimeout => false;

        /// <summary>
        /// Required, bindable dialog title, shown first in the parameter editor.
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [ParameterPriority( 1, true )]
        [ActionDescription( "NotifyAdministrator_Title_Name", "NotifyAdministrator_Title_Description" )]
        [ActionPlaceHolder( "NotifyAdministrator_Title_PlaceHolder" )]
        public StringActionVariable Title { get; }

        /// <summary>
        /// Required message body, edited as a multi-line text area.
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [ParameterPriority( 2 )]
        [UIHints( new[] { "textarea" } )]
        [ActionDescription( "NotifyAdministrator_Message_Name", "NotifyAdministrator_Message_Description" )]
        [ActionPlaceHolder( "NotifyAdministrator_Message_PlaceHolder" )]
        public StringActionVariable Message { get; }

        /// <summary>
        /// Nullable target; leaving it null broadcasts the dialog to every administrator of the
        /// partition's customer instead of one.
        /// </summary>
        [SupportsBinding]
        [ParameterPriority( 3, true )]
        [UIHints( new[] { "foreignkey", "any" } )]
        [ActionDescription( "NotifyAdministrator_AdministratorId_Name", "NotifyAdministrator_AdministratorId_Description" )]
        public PrimitiveActionVariable< int? > AdministratorId { get; }

        /// <summary>
        /// Camera to show in the dialog; a value of 0 means no camera, and BuildContent skips the
        /// lookup.
        /// </summary>
        [UIHints( new[] { "foreignkey" } )]
        [SupportsBinding]
        [ParameterPriority( 4, true )]
        [ActionDescription( "NotifyAdministrator_CameraId_Name", "NotifyAdministrator_CameraId_Description" )]
        public PrimitiveActionVariable< int > CameraId { get; set; }

        /// <summary>
        /// Whether the dialog shows a close button; defaults to true, and is grouped with the two
        /// settings below in the close button section.
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [ParameterPriority( 4 )]
        [ActionDescription( "NotifyAdministrator_Closeable_Name", "NotifyAdministrator_Closeable_Description" )]
        [ActionSection( "NotifyAdministrator_Section_CloseButton", 1, false )]
        [DefaultValue( true )]
        public PrimitiveActionVariable< bool > Closeable { get; set; }

        /// <summary>
        /// Action plan id sent to the client for the close button; it is serialized as given, even
        /// when 0.
        /// </summary>
        [SupportsBinding]
        [UIHints( new[] { "foreignkey" } )]
        [ParameterPriority( 5 )]
        [ActionDescription( "NotifyAdministrator_CloseButtonActionPlanId_Name", "NotifyAdministrator_CloseButtonActionPlanId_Description" )]
        [ActionSection( "NotifyAdministrator_Section_CloseButton", 1, false )]
        public PrimitiveActionVariable< int > CloseButtonActionPlanId { get; }

        /// <summary>
        /// When true, makes BuildContent attach the materialized session variables to the payload.
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [ParameterPriority( 6 )]
        [ActionDescription( "NotifyAdministrator_CloseButtonPersistSessionVariables_Name", "NotifyAdministrator_CloseButtonPersistSessionVariables_Description" )]
        [ActionSection( "NotifyAdministrator_Section_CloseButton", 1, false )]
        public PrimitiveActionVariable< bool > CloseButtonPersistSessionVariables { get; set; }

        /// <summary>
        /// The first button is off by default; its label, close behaviour, action plan and
        /// persistence flag are still serialized while it is disabled.
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [DefaultValue( false )]
        [ParameterPriority( 7 )]
        [ActionDescription( "NotifyAdministrator_Button1Enabled_Name", "NotifyAdministrator_Button1Enabled_Description" )]
        [ActionSection( "NotifyAdministrator_Section_Button1", 2, false )]
        public PrimitiveActionVariable< bool > Button1Enabled { get; set; }

        [SupportsBinding]
        [ParameterPriority( 8 )]
        [ActionDescription( "NotifyAdministrator_Button1Label_Name", "NotifyAdministrator_Button1Label_Description" )]
        [ActionPlaceHolder( "NotifyAdministrator_Button1Label_PlaceHolder" )]
        [ActionSection( "NotifyAdministrator_Section_Button1", 2, false )]
        public StringActionVariable Button1Label { get; }

        /// <summary>
        /// Defaults to true, so clicking the first button also closes the dialog unless this is
        /// turned off.
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [DefaultValue( true )]
        [ParameterPriority( 9 )]
        [ActionDescription( "NotifyAdministrator_Button1CloseOnClick_Name", "NotifyAdministrator_Button1CloseOnClick_Description" )]
        [ActionSection( "NotifyAdministrator_Section_Button1", 2, false )]
        public PrimitiveActionVariable< bool > Button1CloseOnClick { get; }

        [SupportsBinding]
        [UIHints( new[] { "foreignkey" } )]
        [ParameterPriority( 10 )]
        [ActionDescription( "NotifyAdministrator_Button1ActionPlanId_Name", "NotifyAdministrator_Button1ActionPlanId_Description" )]
        [ActionSection( "NotifyAdministrator_Section_Button1", 2, false )]
        public PrimitiveActionVariable< int > Button1ActionPlanId { get; }

        /// <summary>
        /// Like the close button flag, any true value among the three persistence flags makes the
        /// payload include the session variables.
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [ParameterPriority( 11 )]
        [ActionDescription( "NotifyAdministrator_Button1PersistSessionVariables_Name", "NotifyAdministrator_Button1PersistSessionVariables_Description" )]
        [ActionSection( "NotifyAdministrator_Section_Button1", 2, false )]
        public PrimitiveActionVariable< bool > Button1PersistSessionVariables { get; set; }

        /// <summary>
        /// Second button, set up the same way as the first and grouped in its own section; disabled
        /// by default.
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [DefaultValue( false )]
        [ParameterPriority( 12 )]
        [ActionDescription( "NotifyAdministrator_Button2Enabled_Name", "NotifyAdministrator_Button2Enabled_Description" )]
        [ActionSection( "NotifyAdministrator_Section_Button2", 3, false )]
        public PrimitiveActionVariable< bool > Button2Enabled { get; set; }

        [SupportsBinding]
        [ParameterPriority( 13 )]
        [ActionDescription( "NotifyAdministrator_Button2Label_Name", "NotifyAdministrator_Button2Label_Description" )]
        [ActionPlaceHolder( "NotifyAdministrator_Button2Label_PlaceHolder" )]
        [ActionSection( "NotifyAdministrator_Section_Button2", 3, false )]
        public StringActionVariable Button2Label { get; }

        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [DefaultValue( true )]
        [ParameterPriority( 14 )]
        [ActionDescription( "NotifyAdministrator_Button2CloseOnClick_Name", "NotifyAdministrator_Button2CloseOnClick_Description" )]
        [ActionSection( "NotifyAdministrator_Section_Button2", 3, false )]
        public PrimitiveActionVariable< bool > Button2CloseOnClick { get; }

        [SupportsBinding]
        [UIHints( new[] { "foreignkey" } )]
        [ParameterPriority( 15 )]
        [ActionDescription( "NotifyAdministrator_Button2ActionPlanId_Name", "NotifyAdministrator_Button2ActionPlanId_Description" )]
        [ActionSection( "NotifyAdministrator_Section_Button2", 3, false )]
        public PrimitiveActionVariable< int > Button2ActionPlanId { get; }

        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [SupportsBinding]
        [ParameterPriority( 16 )]
        [ActionDescription( "NotifyAdministrator_Button2PersistSessionVariables_Name", "NotifyAdministrator_Button2PersistSessionVariables_Description" )]
        [ActionSection( "NotifyAdministrator_Section_Button2", 3, false )]
        public PrimitiveActionVariable< bool > Button2PersistSessionVariables { get; set; }

        /// <summary>
        /// Returns the delegate the action engine runs; nothing is sent until that delegate is
        /// invoked with a context.
        /// </summary>
        protected override Func< IActionContext, Task< ActionResult > > BuildExecutionFunction()
        {
            return async ( IActionContext context ) =>
            {
                // Validation comes before any value is read or any lookup is made, so an invalid
                // run sends nothing.
                await ValidateParameters( context, true );

                int? adminId = await AdministratorId.GetValue( context );
                // A null administrator id chooses the broadcast path; a customer must be found for
                // the partition before anything is sent.
                if ( adminId == null ) {
                    Db.Customer customer = await _linkingDataManager.FindCustomerByPartition( context.TenantId, context.PartitionId );
                    if ( customer == null )
                        return ActionResult.Error( Validation.CustomerNotFound );

                    // BuildContent is awaited inside the argument list, so the payload is fully
                    // built before the reporter is called.
                    await _realtimeNotificationReporter.NotifyAllAdministrators(
                        context.TenantId,
                        customer.Id,
                        context.PartitionId,
                        await BuildContent( context )
                    );
                }
                else{
                    // Single-administrator path; the id is read from the context again and cast,
                    // relying on the null check above.
                    await _realtimeNotificationReporter.NotifyAdministrator(
                        context.TenantId,
                        (int)await AdministratorId.GetValue( context ),
                        await BuildContent( context )
                    );
                }

                return ActionResult.Success();
            };
        }

        /// <summary>
        /// Resolves every dialog variable against the context, loads the camera if one is set, and
        /// serializes everything into a single JSON object. The property names of the anonymous
        /// objects become the JSON keys that the client receives.
        /// </summary>
        private async Task< string > BuildContent( IActionContext context )
        {
            int cameraId = await CameraId.GetValue( context );
            Db.Camera camera = null;
            // The lookup runs only for a nonzero id; with id 0 both Camera and CameraIntegrator
            // stay null and appear as null in the JSON.
            if ( cameraId != 0 ) camera = await _linkingDataManager.FindCamera( context, cameraId, true );

            var messageText = await Message.GetValue( context );
            var titleText = await Title.GetValue( context );

            var cameraInfo = camera;
            // The null-conditional operator keeps a missing camera from throwing here.
            var cameraIntegratorInfo = camera?.CameraIntegrator;

            // The session variables are materialized only if at least one button persists them.
            // The || chain stops at the first true flag: for example, if the close button flag is
            // false and Button1's flag is true, Button2's flag is never read and the variables are
            // included. If all three flags are false, SessionVariables is null.
            var sessionVariables = await CloseButtonPersistSessionVariables.GetValue( context )
                || await Button1PersistSessionVariables.GetValue( context )
                || await Button2PersistSessionVariables.GetValue( context )
                ? await context.GetSessionVariablesMaterialized()
                : null;

            // Each button object carries its Enabled flag rather than being left out when
            // disabled, so the client decides what to show.
            var closeButton = new
            {
                Enabled = await Closeable.GetValue( context ),
                Action = await CloseButtonActionPlanId.GetValue( context ),
                PersistSession = await CloseButtonPersistSessionVariables.GetValue( context ),
            };

            var button1 = new
            {
                CloseOnClick = await Button1CloseOnClick.GetValue( context ),
                Enabled = await Button1Enabled.GetValue( context ),
                Label = await Button1Label.GetValue( context ),
                Action = await Button1ActionPlanId.GetValue( context ),
                PersistSession = await Button1PersistSessionVariables.GetValue( context ),
            };

            var button2 = new
            {
                CloseOnClick = await Button2CloseOnClick.GetValue( context ),
                Enabled = await Button2Enabled.GetValue( context ),
                Label = await Button2Label.GetValue( context ),
                Action = await Button2ActionPlanId.GetValue( context ),
                PersistSession = await Button2PersistSessionVariables.GetValue( context ),
            };

            // Renaming any of these properties changes the JSON keys the client expects.
            var modalParams = new
            {
                Message = messageText,
                Title = titleText,
                Camera = cameraInfo,
                CameraIntegrator = cameraIntegratorInfo,
                SessionVariables = sessionVariables,
                CloseButton = closeButton,
                Button1 = button1,
                Button2 = button2
            };

            // JsonConvert with default settings keeps the PascalCase property names and writes
            // null members instead of omitting them.
            return JsonConvert.SerializeObject( modalParams );
        }
    }
}
