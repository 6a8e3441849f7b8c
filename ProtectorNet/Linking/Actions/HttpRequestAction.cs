/*
 * Sends one HTTP request to an outside system: address, method, content type, body and headers
 * may all carry variables. The response becomes the last result (HttpRequestActionResult: status,
 * headers and the body in the content wrapper of its type), so later actions read it. A status
 * outside 2xx fails the action. The ACE limits apply: an address on the prohibited list (single
 * addresses or CIDR ranges) is refused, and the response body is capped at HTTPMaxResponseSize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ActionVariables;
using ProtectorNet.ACE.ContentWrappers;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Network")]
    [ActionDescription("HttpRequest_Name", "HttpRequest_Description")]
    public class HttpRequestAction : ActionBase, IAction
    {
        /// <summary>
        /// Falls back to DefaultHTTPSenderFactory when the container registers none. Create is
        /// called once per execution.
        /// </summary>
        private readonly IHTTPSenderFactory senderFactory;
        /// <summary>
        /// Without a registered ACELimitsConfig, the limits come from a newly constructed
        /// instance's defaults.
        /// </summary>
        private readonly ACELimitsConfig aceLimits;

        public HttpRequestAction(IServiceProvider serviceProvider, int customerId, int partitionId, Dictionary<string, object> parameters)
            : base(serviceProvider, customerId, partitionId, parameters)
        {
            Address = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            // Method starts as GET and ContentType as Any until parsing sets them.
            Method = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<HttpRequestType>>(serviceProvider, HttpRequestType.GET);
            ContentType = ActivatorUtilities.CreateInstance<PrimitiveActionVariable<HttpContentTypes>>(serviceProvider, HttpContentTypes.Any);
            Body = ActivatorUtilities.CreateInstance<StringActionVariable>(serviceProvider);
            Headers = ActivatorUtilities.CreateInstance<DictionaryActionVariable>(serviceProvider);

            // Must come after the five assignments above, because parsing writes into those
            // variables.
            ParseParameters(parameters);

            senderFactory = serviceProvider.GetService<IHTTPSenderFactory>() ?? new DefaultHTTPSenderFactory();
            aceLimits = serviceProvider.GetService<ACELimitsConfig>() ?? new ACELimitsConfig();
        }

        public override ActionExpense Expense => ActionExpense.Medium;
        public override bool SupportsFail => true;
        /// <summary>
        /// The inherited Timeout is passed to the sender as a number of seconds.
        /// </summary>
        public override bool SupportsTimeout => true;

        /// <summary>
        /// Only checked at run time, where it must be an absolute http or https address.
        /// </summary>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [SupportsBinding]
        [UIHints(UIHintsAttribute.URL)]
        [ParameterPriority(1, true)]
        [ActionDescription("HttpRequest_Address_Name", "HttpRequest_Address_Description")]
        [ActionPlaceHolder("HttpRequest_Address_PlaceHolder")]
        public StringActionVariable Address { get; set; }

        /// <summary>
        /// The value's enum name, upper-cased, becomes the HTTP verb, so HttpRequestType.GET gives
        /// "GET".
        /// </summary>
        [SupportsBinding]
        [ParameterPriority(2, true)]
        [ActionDescription("HttpRequest_Method_Name", "HttpRequest_Method_Description")]
        public PrimitiveActionVariable<HttpRequestType> Method { get; set; }

        /// <summary>
        /// Only matters when a body is sent. Any is not matched in MediaType, so it becomes
        /// text/plain.
        /// </summary>
        [SupportsBinding]
        [ParameterPriority(3)]
        [ActionDescription("HttpRequest_ContentType_Name", "HttpRequest_ContentType_Description")]
        public PrimitiveActionVariable<HttpContentTypes> ContentType { get; set; }

        [SupportsBinding]
        [UIHints(UIHintsAttribute.TextArea)]
        [ParameterPriority(4)]
        [ActionDescription("HttpRequest_Body_Name", "HttpRequest_Body_Description")]
        public StringActionVariable Body { get; set; }

        /// <summary>
        /// Each entry goes to the request headers first and to the content headers only if that
        /// fails. When there is no body content, such a header is dropped.
        /// </summary>
        [SupportsBinding]
        [ParameterPriority(5)]
        [ActionDescription("HttpRequest_Headers_Name", "HttpRequest_Headers_Description")]
        public DictionaryActionVariable Headers { get; set; }

        [ParameterPriority(6)]
        [ActionDescription("HttpRequest_BypassCertificateValidation_Name", "HttpRequest_BypassCertificateValidation_Description")]
        public bool BypassCertificateValidation { get; set; }

        /// <summary>
        /// When false, each request gets a fresh empty container, so no cookies carry over between
        /// requests.
        /// </summary>
        [ParameterPriority(7)]
        [ActionDescription("HttpRequest_UseCookieContainer_Name", "HttpRequest_UseCookieContainer_Description")]
        public bool UseCookieContainer { get; set; }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            return async context =>
            {
                // Validation runs before any variable is read, so a missing Address stops the
                // action here.
                await ValidateParameters(context);

                var address = await Address.GetValue(context);
                if (!Uri.TryCreate(address, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    return ActionResult.Error($"Invalid address {address}");
                // Checked before the request is built, so a refused address sends nothing.
                if (await IsProhibited(uri))
                    return ActionResult.Error($"Address {uri.Host} is not allowed");

                var method = await Method.GetValue(context);
                var request = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);

                var body = await Body.GetValue(context);
                // A GET never gets a body, and neither does an empty Body, even when ContentType
                // is set.
                if (!string.IsNullOrEmpty(body) && method != HttpRequestType.GET)
                    request.Content = new StringContent(body, Encoding.UTF8, MediaType(await ContentType.GetValue(context)));

                foreach (var header in await Headers.GetValue(context))
                {
                    var value = header.Value?.ToString();
                    // Content headers such as Content-Type are refused by request.Headers, so they
                    // fall through to the content headers here.
                    if (!request.Headers.TryAddWithoutValidation(header.Key, value))
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, value);
                }

                var sender = senderFactory.Create();
                // A size of 0 or less becomes null, meaning no cap. For example, 1048576 is passed
                // on as the limit.
                var maxResponse = aceLimits.HTTPRequest.HTTPMaxResponseSize > 0 ? aceLimits.HTTPRequest.HTTPMaxResponseSize : (long?)null;
                // The plan's cookie container carries cookies from one request of the plan to the next.
                var response = await sender.SendAsync(request, UseCookieContainer ? context.CommonContainer : new CookieContainer(), BypassCertificateValidation, Timeout, null, maxResponse);

                // The body is read whatever the status, so an error result still carries it.
                var content = await response.Content.ReadAsStringAsync();
                // A response with no Content-Type gives "", which falls through to the plain
                // string wrapper.
                var mediaType = response.Content.Headers.ContentType?.MediaType ?? "";
                // The media type is matched by substring, and json is tested before xml. For
                // example, "application/problem+json" gets the JSON wrapper and "text/xml" gets
                // the XML wrapper.
                var result = new HttpRequestActionResult(response.Headers)
                {
                    StatusCode = response.StatusCode,
                    Content = mediaType.Contains("json") ? new JSONContentWrapper(content)
                        : mediaType.Contains("xml") ? new XMLContentWrapper(content)
                        : new StringContentWrapper(content)
                };

                if (response.IsSuccessStatusCode)
                    return ActionResult.Success(result);

                // The result is attached to the error as well, so later actions can read the
                // failing status and body.
                return ActionResult.Error($"Received HTTP Status Code {response.StatusCode}", result);
            };
        }

        /// <summary>
        /// Maps the content type choice to the media type of the body.
        /// </summary>
        private static string MediaType(HttpContentTypes contentType)
        {
            switch (contentType)
            {
                case HttpContentTypes.JSON: return "application/json";
                case HttpContentTypes.XML: return "application/xml";
                case HttpContentTypes.Form: return "application/x-www-form-urlencoded";
                case HttpContentTypes.File: return "application/octet-stream";
                default: return "text/plain";
            }
        }

        private async Task<bool> IsProhibited(Uri uri)
        {
            var prohibited = aceLimits.HTTPRequest.ProhibitedAddressList;
            // An empty or missing list returns at once, before any DNS lookup.
            if (prohibited == null || prohibited.Count == 0)
                return false;

            // A literal IP host skips DNS. A host name is resolved, and every address it resolves
            // to is checked.
            var addresses = IPAddress.TryParse(uri.Host, out var literal) ? new[] { literal } : await Dns.GetHostAddressesAsync(uri.Host);
            foreach (var entry in prohibited)
            {
                // An entry with '/' that fails to parse as a network falls to the else branch and
                // is compared as plain text.
                if (entry.Contains('/') && IPNetwork.TryParse(entry, out var network))
                {
                    if (addresses.Any(a => network.Contains(a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a)))
                        return true;
                }
                else if (string.Equals(entry, uri.Host, StringComparison.OrdinalIgnoreCase) || addresses.Any(a => a.ToString() == entry))
                {
                    // Reached when the entry equals the host name, ignoring case, or exactly
                    // equals the text of a resolved address.
                    return true;
                }
            }
            return false;
        }
    }
}
