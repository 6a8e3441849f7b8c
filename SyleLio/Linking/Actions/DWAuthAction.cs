/*
 * Performs an authentication handshake against the server given by Address and returns a token and
 * realm for later calls. The constructor creates the three string parameters, parses the incoming
 * parameter dictionary, then resolves an HTTP sender factory. When the action runs, it validates
 * its parameters and sends a GET to Address plus "/api/gettime". It deserializes the JSON reply
 * into GetTimeResponse and passes it, with the username and password, to GenerateToken. Every
 * exception raised inside the request block becomes an error result instead of propagating.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.CameraIntegration.DWSpectrumV1;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Camera"), ActionDescription("DWAuth_Name", "DWAuth_Description")]
    [Microsoft.FeatureManagement.Mvc.FeatureGate(VendorFeatureFlags.Cameras)]
    public class DWAuthAction : ActionBase
    {
        private readonly IHTTPSenderFactory senderFactory;

        public DWAuthAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters) : base(serviceProvider, customerId, partitionId, parameters)
        {
            // The variables are instantiated before ParseParameters runs, so the properties
            // already hold objects when the parameter dictionary is parsed.
            Address = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            Username = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            Password = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);

            ParseParameters(parameters);

            // If the container has no IHTTPSenderFactory registered, a DefaultHTTPSenderFactory is
            // used instead.
            senderFactory = serviceProvider.GetService<IHTTPSenderFactory>() ?? new DefaultHTTPSenderFactory();
        }
        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                // Validation happens before any network traffic, so missing required values stop
                // the action before a request is sent.
                await ValidateParameters(context, true);

                // ServicePointManager is process-wide, so this TLS 1.2 setting also applies to
                // other connections made by the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


                using var message = new HttpRequestMessage(HttpMethod.Get, await Address.GetValue(context) + "/api/gettime");
                var sender = senderFactory.Create();
                try
                {
                    // A new CookieContainer is created on each run, so no cookies carry over
                    // between executions; Timeout is the action's configured limit.
                    using var result = await sender.SendAsync(message, new CookieContainer(), true, Timeout);

                    // A non-success status throws here, and the catch below turns it into an error
                    // result.
                    result.EnsureSuccessStatusCode();
                    using var stream = await result.Content.ReadAsStreamAsync();
                    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(DWSpectrumV1CameraSyncronizer.GetTimeResponse));
                    // ReadObject throws on a malformed body, which also ends in the catch.
                    var json = (DWSpectrumV1CameraSyncronizer.GetTimeResponse)serializer.ReadObject(stream);


                    // The credentials are resolved only after the time reply has been read
                    // successfully.
                    var username = await Username.GetValue(context);
                    var password = await Password.GetValue(context);
                    var token = DWSpectrumV1CameraSyncronizer.GenerateToken(username, password, json);

                    return ActionResult.Success(new DWAuthActionResult { AuthToken = token, Realm = json.Reply.Realm });
                }
                catch (Exception ex)
                {
                    // Only one level is unwrapped, so the result reports the inner cause when
                    // there is one, otherwise the exception itself.
                    return ActionResult.Error(ex.InnerException != null ? ex.InnerException : ex);
                }
            };
        }
        public override ActionExpense Expense => ActionExpense.Low;
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => true;


        #region Action Parameters


        [ActionDescription("DWAuth_Address_Name", "DWAuth_Address_Description")]
        [ActionPlaceHolder("DWAuth_Address_PlaceHolder")]
        [SupportsBinding, UIHints("url"), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), ParameterPriority(1, true)]
        public StringActionVariable Address { get; set; }

        [ActionDescription("DWAuth_Username_Name", "DWAuth_Username_Description")]
        [ActionPlaceHolder("DWAuth_Username_PlaceHolder")]
        [SupportsBinding, Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), ParameterPriority(2, true)]
        public StringActionVariable Username { get; set; }

        [ActionDescription("DWAuth_Password_Name", "DWAuth_Password_Description")]
        [SupportsBinding, UIHints("password"), Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation)), ParameterPriority(3)]
        public StringActionVariable Password { get; set; }
        #endregion
    }
}
