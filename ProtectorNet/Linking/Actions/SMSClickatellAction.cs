/*
 * Sends one SMS through Clickatell's HTTP GET interface, building the request URL from bound
 * credentials, a phone number and the message text. The constructor creates the five string
 * variables and parses the parameters. It then picks an HTTP sender factory from the service
 * provider and the gateway address from configuration. Each run validates and resolves every
 * variable, strips punctuation from the number, URL-encodes the text, formats the URL and sends it
 * with the action's Timeout. Only the HTTP status of the response decides success.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

#endregion

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_SMS")]
    [ActionWarning("ClickATell_Warning")]
    [ActionDescription("SMSClickatell_Name", "SMSClickatell_Description")]
    public class SMSClickatellAction : ActionBase, IAction
    {
        /// <summary>
        /// Comes from the service provider when one is registered, else DefaultHTTPSenderFactory; a
        /// new sender is created from it on each run.
        /// </summary>
        private readonly IHTTPSenderFactory senderFactory;
        // The gateway's address: the SMS:ClickatellAddress setting, or Clickatell's own.
        private readonly string address;

        public SMSClickatellAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            Message = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            To = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);

            Username = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            Password = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            APIKey = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);

            ParseParameters(parameters);

            senderFactory = serviceProvider.GetService<IHTTPSenderFactory>() ?? new DefaultHTTPSenderFactory();
            // The null-conditional covers both a missing IConfiguration and a missing key, and
            // either falls back to the public address. The value becomes the URL prefix, so a
            // value ending in a slash gives a double slash before http.
            address = serviceProvider.GetService<IConfiguration>()?["SMS:ClickatellAddress"] ?? "https://api.clickatell.com";
        }

        public override ActionExpense Expense => ActionExpense.MEDIUM;

        #region Overrides

        public override bool SupportsFail => true;
        public override bool SupportsTimeout => true;

        #endregion

        #region Message
        /// <summary>
        /// The length limit is 160 characters, the size of a single standard SMS.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(160, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints("textarea")]
        [ParameterPriority(5)]
        [ActionDescription("SMSClickatell_Message_Name", "SMSClickatell_Message_Description")]
        [ActionPlaceHolder("SMSClickatell_Message_PlaceHolder")]
        public StringActionVariable Message { get; set; }
        #endregion

		#region To
		[Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints("phone")]
        [ParameterPriority(4)]
        [ActionDescription("SMSClickatell_To_Name", "SMSClickatell_To_Description")]
        [ActionPlaceHolder("SMSClickatell_To_PlaceHolder")]
        public StringActionVariable To { get; set; }
        #endregion

        #region Username
        /// <summary>
        /// The three credentials are required and bindable; each is resolved at run time and placed
        /// in the query string as it stands.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(1, false)]
        [ActionDescription("SMSClickatell_Username_Name", "SMSClickatell_Username_Description")]
        [ActionPlaceHolder("SMSClickatell_Username_PlaceHolder")]
        public StringActionVariable Username { get; set; }
        #endregion

        #region Password
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints("password")]
		[ParameterPriority(2, false)]
        [ActionDescription("SMSClickatell_Password_Name", "SMSClickatell_Password_Description")]
        public StringActionVariable Password { get; set; }
        #endregion

        #region APIKey
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [ParameterPriority(3, false)]
        [ActionDescription("SMSClickatell_APIKey_Name", "SMSClickatell_APIKey_Description")]
		public StringActionVariable APIKey { get; set; }
		#endregion

		/// <summary>
		/// The placeholders are filled in this order: user, password, api_id, to, text, the gateway's
		/// address. Only the text is URL-encoded, so the credentials must not contain characters such
		/// as &amp; or #.
		/// </summary>
		private const string UriFormat = "{5}/http/sendmsg?user={0}&password={1}&api_id={2}&to={3}&text={4}";

		protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return (async context =>
            {
                await ValidateParameters(context);

                var username = await Username.GetValue(context);
                var password = await Password.GetValue(context);
                var apiKey = await APIKey.GetValue(context);
                var to = await To.GetValue(context);

                // Removes parentheses, plus signs, spaces and hyphens, so "+1 (234) 567-890"
                // becomes "1234567890"; other characters, such as dots, stay.
                var smsAddress = to.Replace(")", "", StringComparison.CurrentCultureIgnoreCase)
                    .Replace("(", "", StringComparison.CurrentCultureIgnoreCase)
                    .Replace("+", "", StringComparison.CurrentCultureIgnoreCase)
                    .Replace(" ", "", StringComparison.CurrentCultureIgnoreCase)
                    .Replace("-", "", StringComparison.CurrentCultureIgnoreCase);

                var message = await Message.GetValue(context);

                // The order of the arguments must match the placeholder numbers in UriFormat; only
                // the message goes through FormatMessage.
                var fullUri = String.Format(UriFormat,
                    username,
                    password,
                    apiKey,
                    smsAddress,
                    FormatMessage(message),
                    address);

                // The request is disposed at the end of the run, as is the response below.
                using var msg = new HttpRequestMessage(HttpMethod.Get, fullUri);

                var sender = senderFactory.Create();
                // Each send gets a fresh CookieContainer, so no cookies carry over between runs;
                // the inherited Timeout is passed along because this action supports timeouts.
                using var result = await sender.SendAsync(msg, new CookieContainer(), false, Timeout);

                // IsSuccessStatusCode is true for codes 200 to 299; the response body is not read.
                if (result.IsSuccessStatusCode)
                    return ActionResult.Success();

                // The status prints by its enum name, so 401 gives "Received HTTP Status Code
                // Unauthorized".
                return ActionResult.Error($"Received HTTP Status Code {result.StatusCode}");
            });
        }


        /// <summary>
        /// WebUtility.UrlEncode turns spaces into + and reserved characters into percent escapes,
        /// so "A&amp;B 1" becomes "A%26B+1".
        /// </summary>
        private string FormatMessage(string message)
        {
            return WebUtility.UrlEncode(message);
        }
    }
}
