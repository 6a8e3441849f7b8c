/*
 * Sends an SMS through the Twilio REST API as a linking action. The constructor creates the six
 * string variables, fills them from the parameter dictionary and gets an HTTP sender factory from
 * the service provider, or uses the default factory if none is registered. On execution, each
 * bound value is resolved against the action context. Both phone numbers are reduced to a
 * plus-prefixed string, and a form-encoded POST goes to the account's Messages endpoint with the
 * account SID and auth token as credentials. Only the HTTP status of the reply decides between
 * success and error.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.Lang;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Net;
using static ProtectorNet.Lang.Linking;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory(nameof(Category_SMS))]
    [ActionWarning(nameof(Twilio_Warning))]
    [ActionDescription(nameof(SMSTwilio_Name), nameof(SMSTwilio_Description))]
    public class SMSTwilioAction : ActionBase
    {
        /// <summary>
        /// Resolved once in the constructor; a new sender is created from it on every execution.
        /// </summary>
        private readonly IHTTPSenderFactory senderFactory;

        /// <summary>
        /// Limited to 160 characters by StringLength and sent as the Body field as it is, with none
        /// of the normalization applied to To and From.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ActionPlaceHolder(nameof(SMSTwilio_Message_PlaceHolder))]
        [StringLength(160, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeStringLength))]
        [ActionDescription(nameof(SMSTwilio_Message_Name), nameof(SMSTwilio_Message_Description))]
        [UIHints("textarea")]
        [SupportsBinding]
        [ParameterPriority(5, true)]
        public StringActionVariable Message { get; set; }

        /// <summary>
        /// May be typed with formatting: on execution, parentheses, plus signs, spaces and hyphens
        /// are removed and one plus is put in front, so other characters such as dots stay in the
        /// number.
        /// </summary>
        [UIHints("phone")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ActionPlaceHolder(nameof(SMSTwilio_To_PlaceHolder))]
        [ActionDescription(nameof(SMSTwilio_To_Name), nameof(SMSTwilio_To_Description))]
        [SupportsBinding]
        [ParameterPriority(3, true)]
        public StringActionVariable To { get; set; }

        [UIHints("phone")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ActionPlaceHolder(nameof(SMSTwilio_From_PlaceHolder))]
        [ActionDescription(nameof(SMSTwilio_From_Name), nameof(SMSTwilio_From_Description))]
        [SupportsBinding]
        [ParameterPriority(4)]
        public StringActionVariable From { get; set; }
        
        /// <summary>
        /// Used twice: as a path segment of the request URI and as the user name of the request
        /// credentials.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ActionDescription(nameof(SMSTwilio_AccountSid_Name), nameof(SMSTwilio_AccountSid_Desciption))]
        [SupportsBinding]
        [ParameterPriority(1)]
        public StringActionVariable AccountSid { get; set; }

        /// <summary>
        /// Only used as the password of the NetworkCredential handed to the sender.
        /// </summary>
        [UIHints("password")]
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ActionDescription(nameof(SMSTwilio_AuthToken_Name), nameof(SMSTwilio_AuthToken_Description))]
        [SupportsBinding]
        [ParameterPriority(2)]
        public StringActionVariable AuthToken { get; set; }

        /// <summary>
        /// The account path is appended with plain string concatenation, so a trailing slash here
        /// produces a double slash in the request URI.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = nameof(Validation.AttributeRequired))]
        [ActionPlaceHolder(nameof(SMSTwilio_TwilioBaseURI_PlaceHolder))]
        [ActionDescription(nameof(SMSTwilio_TwilioBaseURI_Name), nameof(SMSTwilio_TwilioBaseURI_Description))]
        [System.ComponentModel.DefaultValue("https://api.twilio.com/2010-04-01")] 
        [SupportsBinding]
        [ParameterPriority(99)]
        public StringActionVariable TwilioBaseURI { get; set; }

        /// <summary>
        /// The variables must exist before ParseParameters runs, because parsing fills them; the
        /// base URI variable starts with the same default that its DefaultValue attribute shows.
        /// </summary>
        public SMSTwilioAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            Message = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            To = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            From = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            AccountSid = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            AuthToken = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            TwilioBaseURI = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider, "https://api.twilio.com/2010-04-01");
            ParseParameters(parameters);
            // GetService returns null when no factory is registered, and that null selects the
            // default factory.
            senderFactory = serviceProvider.GetService<IHTTPSenderFactory>() ?? new DefaultHTTPSenderFactory();
        }

        protected override Func<IActionContext, System.Threading.Tasks.Task<ActionResult>> BuildExecutionFunction()
        {
            return async (IActionContext context) =>
            {
                // Validation is awaited before any parameter value is read or any request is
                // built.
                await ValidateParameters(context);

                // For example, base B and SID AC1 give B/Accounts/AC1/Messages; the SID is
                // inserted without URL encoding.
                string fullUri = await TwilioBaseURI.GetValue(context) + "/Accounts/" + await AccountSid.GetValue(context) + "/Messages";

                // To and From are normalized the same way, for example "+1 (555) 123-4567" becomes
                // "+15551234567", so an existing leading plus is not doubled.
                List<KeyValuePair<string, string>> postData = new()
                {
                    new KeyValuePair<string, string>("To", "+" + (await To.GetValue(context))
                        .Replace(")", "", StringComparison.CurrentCultureIgnoreCase)
                        .Replace("(", "", StringComparison.CurrentCultureIgnoreCase)
                        .Replace("+", "", StringComparison.CurrentCultureIgnoreCase)
                        .Replace(" ", "", StringComparison.CurrentCultureIgnoreCase)
                        .Replace("-", "", StringComparison.CurrentCultureIgnoreCase)),
                    new KeyValuePair<string, string>("From", "+" + (await From.GetValue(context))
                        .Replace(")", "", StringComparison.CurrentCultureIgnoreCase)
                        .Replace("(", "", StringComparison.CurrentCultureIgnoreCase)
                        .Replace("+", "", StringComparison.CurrentCultureIgnoreCase)
                        .Replace(" ", "", StringComparison.CurrentCultureIgnoreCase)
                        .Replace("-", "", StringComparison.CurrentCultureIgnoreCase)),
                    new KeyValuePair<string, string>("Body", await Message.GetValue(context))
                };

                using FormUrlEncodedContent content = new FormUrlEncodedContent(postData);

                // A fresh sender for each execution, taken from the factory chosen in the
                // constructor.
                var sender = senderFactory.Create();

                using HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, fullUri);

                msg.Content = new FormUrlEncodedContent(postData);
                // Each request gets its own new cookie container and the action's Timeout, and the
                // credentials are resolved again from the bound SID and token variables.
                using var result = await sender.SendAsync(msg, new CookieContainer(), false, Timeout, new NetworkCredential(await AccountSid.GetValue(context), await AuthToken.GetValue (context)));

                // IsSuccessStatusCode is true only for codes 200 to 299; any other status becomes
                // an error result whose message names the status code.
                return result.IsSuccessStatusCode ? ActionResult.Success() : ActionResult.Error($"Received HTTP Status Code {result.StatusCode}");
            };
        }
        public override ActionExpense Expense => ActionExpense.Medium;
        /// <summary>
        /// Failure and timeout are both supported, which matches the error results above and the
        /// Timeout passed to the sender.
        /// </summary>
        public override bool SupportsFail => true;
        public override bool SupportsTimeout => true;
    }
}
