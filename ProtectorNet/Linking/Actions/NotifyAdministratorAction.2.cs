/*
 * Defines a linking action that sends a realtime notification to one administrator, or to every
 * administrator of the partition's customer, with optional camera data, session variables and up
 * to three buttons. The constructor resolves two services and creates one action variable per
 * setting, and only then calls ParseParameters on the parameters dictionary. At run time the
 * delegate from BuildExecutionFunction validates the parameters, reads AdministratorId to choose
 * the target, and calls BuildContent. BuildContent resolves every variable against the same
 * context and serialises the results into one JSON string for the reporter.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    /// <summary>
    /// An action used to notify an administrator in the web platform.
    /// Notifications can have action buttons that can execute an action plan.
    /// </summary>
    [ActionCategory("Category_Network")]
    [ActionDescription("NotifyAdministrator_Name", "NotifyAdministrator_Description")]
    public class NotifyAdministratorAction : ActionBase
    {
        /// <summary>
        /// Used for two lookups: the customer that owns the context's partition, when broadcasting,
        /// and the camera named by CameraId.
        /// </summary>
        private readonly ILinkingDataManager _linkingDataManager;
        /// <summary>
        /// Delivers the JSON string from BuildContent, either to a single administrator id or to
        /// all administrators of a customer and partition.
        /// </summary>
        private readonly Controllers.IRealtimeNotificationReporter _realtimeNotificationReporter;

        /// <summary>
        /// GetRequiredService throws when a service is not registered, so a missing registration
        /// fails here at construction instead of during execution.
        /// </summary>
        public NotifyAdministratorAction(
            IServiceProvider serviceProvider,
            int customerId,
            int partitionId,
            Dictionary<string, object> parameters
        )
        : base(serviceProvider, customerId, partitionId, parameters)
        {
            _linkingDataManager = serviceProvider.GetRequiredService<ILinkingDataManager>();
            _realtimeNotificationReporter = serviceProvider.GetRequiredService<Controllers.IRealtimeNotificationReporter>();

            // ActivatorUtilities builds each variable with its constructor dependencies taken from
            // the provider. AdministratorId is a nullable int because a null value selects the
            // broadcast branch at execution.
            AdministratorId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int?>>(serviceProvider);
            // A CameraId value of 0 means no camera: BuildContent skips the lookup and serialises
            // camera and integrator as null.
            CameraId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            Title = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            Message = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);

            Closeable = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            CloseButtonActionPlanId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            CloseButtonPersistSessionVariables = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);

            Button1Enabled = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            Button1CloseOnClick = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            Button1Label = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            Button1ActionPlanId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            Button1PersistSessionVariables = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);

            Button2Enabled = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            Button2CloseOnClick = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);
            Button2Label = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            Button2ActionPlanId = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<int>>(serviceProvider);
            Button2PersistSessionVariables = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<bool>>(serviceProvider);

            // Runs last, after every variable property above has been assigned, so none of them is
            // still null when the parameters are parsed.
            ParseParameters(parameters);
        }

        public override ActionExpense Expense => ActionExpense.Fixed;

        public override bool SupportsFail => false;

        public override bool SupportsTimeout => false;

        #region Variables
        /// <summary>
        /// Required and bindable. The validation message comes from the Validation resource's
        /// AttributeRequired entry.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(1, true)]
        [ActionDescription("NotifyAdministrator_Title_Name", "NotifyAdministrator_Title_Description")]
        [ActionPlaceHolder("NotifyAdministrator_Title_PlaceHolder")]
        public StringActionVariable Title { get; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(2)]
        [UIHints("textarea")]
        [ActionDescription("NotifyAdministrator_Message_Name", "NotifyAdministrator_Message_Description")]
        [ActionPlaceHolder("NotifyAdministrator_Message_PlaceHolder")]
        public StringActionVariable Message { get; }

        /// <summary>
        /// Not marked Required. When its value resolves to null, the action looks up the customer
        /// and notifies all of its administrators instead of one.
        /// </summary>
        [SupportsBinding]
        [ParameterPriority(3, true)]
        [UIHints("foreignkey", "any")]
        [ActionDescription("NotifyAdministrator_AdministratorId_Name", "NotifyAdministrator_AdministratorId_Description")]
        public PrimitiveActionVariable<int?> AdministratorId { get; }

        /// <summary>
        /// Optional. The value 0 leaves the payload's camera and integrator fields null.
        /// </summary>
        [UIHints("foreignkey")]
        [SupportsBinding]
        [ParameterPriority(4, true)]
        [ActionDescription("NotifyAdministrator_CameraId_Name", "NotifyAdministrator_CameraId_Description")]
        public PrimitiveActionVariable<int> CameraId { get; set; }
        #endregion

        #region Close Button
        /// <summary>
        /// Defaults to true. It is copied into closeButton.Closeable in the payload and is not
        /// otherwise checked by this action.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(4)]
        [ActionDescription("NotifyAdministrator_Closeable_Name", "NotifyAdministrator_Closeable_Description")]
        [ActionSection("NotifyAdministrator_Section_CloseButton", 1, false)]
        [DefaultValue(true)]
        public PrimitiveActionVariable<bool> Closeable { get; set; }

        /// <summary>
        /// Optional. The value is copied unchanged into closeButton.ActionPlanId.
        /// </summary>
        [SupportsBinding]
        [UIHints("foreignkey")]
        [ParameterPriority(5)]
        [ActionDescription("NotifyAdministrator_CloseButtonActionPlanId_Name", "NotifyAdministrator_CloseButtonActionPlanId_Description")]
        [ActionSection("NotifyAdministrator_Section_CloseButton", 1, false)]
        public PrimitiveActionVariable<int> CloseButtonActionPlanId { get; }

        /// <summary>
        /// If this flag or either button's persist flag is true, the session variables are
        /// materialised once and placed at the top level of the payload.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(6)]
        [ActionDescription("NotifyAdministrator_CloseButtonPersistSessionVariables_Name", "NotifyAdministrator_CloseButtonPersistSessionVariables_Description")]
        [ActionSection("NotifyAdministrator_Section_CloseButton", 1, false)]
        public PrimitiveActionVariable<bool> CloseButtonPersistSessionVariables { get; set; }
        #endregion

        #region Button 1
        /// <summary>
        /// Defaults to false. This action does not branch on the flag: every button field is
        /// serialised whether the button is enabled or not.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [DefaultValue(false)]
        [ParameterPriority(7)]
        [ActionDescription("NotifyAdministrator_Button1Enabled_Name", "NotifyAdministrator_Button1Enabled_Description")]
        [ActionSection("NotifyAdministrator_Section_Button1", 2, false)]
        public PrimitiveActionVariable<bool> Button1Enabled { get; set; }

        [SupportsBinding]
        [ParameterPriority(8)]
        [ActionDescription("NotifyAdministrator_Button1Label_Name", "NotifyAdministrator_Button1Label_Description")]
        [ActionPlaceHolder("NotifyAdministrator_Button1Label_PlaceHolder")]
        [ActionSection("NotifyAdministrator_Section_Button1", 2, false)]
        public StringActionVariable Button1Label { get; }

        /// <summary>
        /// Defaults to true. It is sent as button1.CloseOnClick.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [DefaultValue(true)]
        [ParameterPriority(9)]
        [ActionDescription("NotifyAdministrator_Button1CloseOnClick_Name", "NotifyAdministrator_Button1CloseOnClick_Description")]
        [ActionSection("NotifyAdministrator_Section_Button1", 2, false)]
        public PrimitiveActionVariable<bool> Button1CloseOnClick { get; }

        [SupportsBinding]
        [UIHints("foreignkey")]
        [ParameterPriority(10)]
        [ActionDescription("NotifyAdministrator_Button1ActionPlanId_Name", "NotifyAdministrator_Button1ActionPlanId_Description")]
        [ActionSection("NotifyAdministrator_Section_Button1", 2, false)]
        public PrimitiveActionVariable<int> Button1ActionPlanId { get; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(11)]
        [ActionDescription("NotifyAdministrator_Button1PersistSessionVariables_Name", "NotifyAdministrator_Button1PersistSessionVariables_Description")]
        [ActionSection("NotifyAdministrator_Section_Button1", 2, false)]
        public PrimitiveActionVariable<bool> Button1PersistSessionVariables { get; set; }
        #endregion

        #region Button 2
        /// <summary>
        /// Mirrors Button1Enabled for the second button. It defaults to false and is sent as
        /// button2.Enabled.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [DefaultValue(false)]
        [ParameterPriority(12)]
        [ActionDescription("NotifyAdministrator_Button2Enabled_Name", "NotifyAdministrator_Button2Enabled_Description")]
        [ActionSection("NotifyAdministrator_Section_Button2", 3, false)]
        public PrimitiveActionVariable<bool> Button2Enabled { get; set; }

        [SupportsBinding]
        [ParameterPriority(13)]
        [ActionDescription("NotifyAdministrator_Button2Label_Name", "NotifyAdministrator_Button2Label_Description")]
        [ActionPlaceHolder("NotifyAdministrator_Button2Label_PlaceHolder")]
        [ActionSection("NotifyAdministrator_Section_Button2", 3, false)]
        public StringActionVariable Button2Label { get; }

        /// <summary>
        /// Defaults to true. It is sent as button2.CloseOnClick.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [DefaultValue(true)]
        [ParameterPriority(14)]
        [ActionDescription("NotifyAdministrator_Button2CloseOnClick_Name", "NotifyAdministrator_Button2CloseOnClick_Description")]
        [ActionSection("NotifyAdministrator_Section_Button2", 3, false)]
        public PrimitiveActionVariable<bool> Button2CloseOnClick { get; }

        [SupportsBinding]
        [UIHints("foreignkey")]
        [ParameterPriority(15)]
        [ActionDescription("NotifyAdministrator_Button2ActionPlanId_Name", "NotifyAdministrator_Button2ActionPlanId_Description")]
        [ActionSection("NotifyAdministrator_Section_Button2", 3, false)]
        public PrimitiveActionVariable<int> Button2ActionPlanId { get; }

        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [SupportsBinding]
        [ParameterPriority(16)]
        [ActionDescription("NotifyAdministrator_Button2PersistSessionVariables_Name", "NotifyAdministrator_Button2PersistSessionVariables_Description")]
        [ActionSection("NotifyAdministrator_Section_Button2", 3, false)]
        public PrimitiveActionVariable<bool> Button2PersistSessionVariables { get; set; }
        #endregion

        /// <summary>
        /// The returned delegate is the whole execution. It yields Error only when no customer is
        /// found for a broadcast; otherwise it yields Success once the reporter call has completed.
        /// </summary>
        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async (context) =>
            {
                // Validation runs before any variable value is read or any notification is sent.
                await ValidateParameters(context, true);
                // A null value sends the broadcast path below. Any value, including 0, goes to a
                // single administrator.
                var adminId = await AdministratorId.GetValue(context);
                if (adminId == null)
                {
                    // The customer is found from the tenant and partition. Its Id, not the tenant
                    // id, is what the broadcast call needs.
                    var customer = await _linkingDataManager.FindCustomerByPartition(context.TenantId, context.PartitionId);
                    // With no customer, the action returns an error and no notification is sent.
                    if (customer == null)
                        return ActionResult.Error(Validation.CustomerNotFound);
                    // BuildContent is awaited first, so the payload is fully built before the
                    // reporter is called.
                    await _realtimeNotificationReporter.NotifyAllAdministrators(context.TenantId, customer.Id, context.PartitionId, await BuildContent(context));
                }
                else
                {
                    // Reads AdministratorId from the context again and unwraps it with .Value.
                    // This relies on the second read still being non-null, as it was at the check
                    // above.
                    await _realtimeNotificationReporter.NotifyAdministrator(context.TenantId, (await AdministratorId.GetValue(context)).Value, await BuildContent(context));
                }
                return ActionResult.Success();
            };
        }

        /// <summary>
        /// Resolves every notification setting against the context and returns them as one JSON
        /// object string. It is called once per execution, in whichever branch runs.
        /// </summary>
        private async Task<string> BuildContent(IActionContext context)
        {
            // Camera lookup happens only for a non-zero id. If FindCamera returns null, camera and
            // integrator both stay null.
            var cameraId = await CameraId.GetValue(context);
            Db.Camera? camera = null;
            if (cameraId != 0)
                camera = await _linkingDataManager.FindCamera(context, cameraId, true);
            var message = await Message.GetValue(context);
            var title = await Title.GetValue(context);
            // The integrator is taken from the loaded camera entity and stays null when there is
            // no camera.
            var integrator = camera != null ? camera.CameraIntegrator : null;

            // The || chain short-circuits. For example, if the close-button flag is false and
            // Button1's flag is true, Button2's flag is not read here and persist is true.
            var persist = (await CloseButtonPersistSessionVariables.GetValue(context))
                || (await Button1PersistSessionVariables.GetValue(context))
                || (await Button2PersistSessionVariables.GetValue(context));

            // When persist is false, sessionVariables is null and appears as null in the JSON.
            var sessionVariables = persist ? await context.GetSessionVariablesMaterialized() : null;

            // Anonymous objects keep their member names in the JSON, so the payload has
            // closeButton.Closeable, closeButton.ActionPlanId and
            // closeButton.PersistSessionVariables.
            var closeButton = new
            {
                Closeable = await Closeable.GetValue(context),
                ActionPlanId = await CloseButtonActionPlanId.GetValue(context),
                PersistSessionVariables = await CloseButtonPersistSessionVariables.GetValue(context)
            };

            // Each persist flag is read a second time here, so every button's flag appears in the
            // payload no matter what the short-circuit above evaluated.
            var button1 = new
            {
                CloseOnClick = await Button1CloseOnClick.GetValue(context),
                Enabled = await Button1Enabled.GetValue(context),
                Label = await Button1Label.GetValue(context),
                ActionPlanId = await Button1ActionPlanId.GetValue(context),
                PersistSessionVariables = await Button1PersistSessionVariables.GetValue(context)
            };

            var button2 = new
            {
                CloseOnClick = await Button2CloseOnClick.GetValue(context),
                Enabled = await Button2Enabled.GetValue(context),
                Label = await Button2Label.GetValue(context),
                ActionPlanId = await Button2ActionPlanId.GetValue(context),
                PersistSessionVariables = await Button2PersistSessionVariables.GetValue(context)
            };

            // Newtonsoft names each top-level member after its local variable: message, title,
            // camera, integrator, sessionVariables, closeButton, button1 and button2. It
            // serialises the whole camera object and, with default settings, writes null members
            // as null.
            var output = Newtonsoft.Json.JsonConvert.SerializeObject(new { message, title, camera, integrator, sessionVariables, closeButton, button1, button2 });
            return output;
        }
    }
}
