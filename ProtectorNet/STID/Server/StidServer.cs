/*
 * Wraps the STID mobile ID web API. Each public method first resolves the caller's token through
 * GetAccessToken, then builds a route and sends it through ApiCall, which deserializes the JSON
 * reply into the requested type. A token containing "::" is treated as client credentials and
 * exchanged for an OAuth bearer token. That sets the shared OAuth flag, so routes leave the token
 * out of the query string and ApiCall targets the OAuth host with a Bearer header. GetAccessToken
 * takes OAuthLock and ApiCall releases it, so each GetAccessToken call must be followed by exactly
 * one ApiCall.
 */
using Newtonsoft.Json;
using ProtectorNet.STID.Server.DTO;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Runtime.Serialization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Method = RestSharp.Method;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.STID.Server
{
	/// <summary>
	/// The OAuth flag is shared state on a singleton, so a lock is held from GetAccessToken until the
	/// matching ApiCall completes, and concurrent calls are handled one at a time.
	/// </summary>
	public class StidServer : IStidServer
    {
        /// <summary>
        /// Base address for plain-token calls, where the token travels in the query string or the
        /// request body.
        /// </summary>
        private readonly string StidServerAddress;
        /// <summary>
        /// Base address used once GetAccessToken has obtained an OAuth token; ApiCall picks between
        /// the two by the OAuth flag.
        /// </summary>
        private readonly string StidServerAddressOauth;
        /// <summary>
        /// Written by the latest GetAccessToken and read by the route builders and ApiCall; it
        /// stays consistent for one call only because OAuthLock is held between those steps.
        /// </summary>
        private bool OAuth = false;
        /// <summary>
        /// Single-slot semaphore acquired in GetAccessToken and released either there on failure or
        /// in ApiCall's finally block, never by the public methods themselves.
        /// </summary>
        private readonly SemaphoreSlim OAuthLock = new SemaphoreSlim(1, 1);

		public StidServer()
		{
			StidServerAddress = "https://stidmobile-id.com:9090/api";
			StidServerAddressOauth = "https://stidmobile-id.com:9092/api";
        }

		//------------------------------------------------------
		// Get Available Credits
		//------------------------------------------------------
		public async Task<StidCreditsResponse> GetAvailableCredits(string accessToken)
		{
			accessToken = await GetAccessToken(accessToken);
            // Under OAuth the token goes in the Authorization header, so the route carries no
            // query string; otherwise the raw token is appended, as in the other GET methods.
            var route = OAuth ? "GetReservedCreditsV2" : "GetReservedCreditsV2/?accessToken=" + accessToken;
            var result = await ApiCall<StidCreditsResponse>(route, HttpMethod.Get, null, accessToken);
			return result;
		}

		//-------------------------------------------------------
		// Get / Set Language
		//-------------------------------------------------------
		public async Task<StidGetLanguage> GetLanguage(string accessToken)
        {
			accessToken = await GetAccessToken(accessToken);
            var route = OAuth ? "GetLanguageV1" : "GetLanguageV1/?accessToken=" + accessToken;
            var result = await ApiCall<StidGetLanguage>(route, HttpMethod.Get, null, accessToken);
            return result;
        }

        public async Task<STIDResponseMessage> SetLanguage(string accessToken, string language)
        {
			accessToken = await GetAccessToken(accessToken);
            const string route = "SetLanguageV1";

            // The token also travels in the JSON body; under OAuth it is the bearer token returned
            // by GetAccessToken.
            var newRequest = new SetLanguage
            {
                Language = language,
                AccessToken = accessToken
            };
            var result = await ApiCall<STIDResponseMessage>(route, HttpMethod.Put, newRequest, accessToken);
            return result;
        }

		//------------------------------------------------------------------
		// Site List/Reader configuration List
		//------------------------------------------------------------------
        public async Task<List<STIDSiteResponse>> GetStidSiteList(string accessToken)
        {
			accessToken = await GetAccessToken(accessToken);

            var route = OAuth ? "GetSiteListV1" : "GetSiteListV1/?accessToken=" + accessToken;
            var result = await ApiCall<List<STIDSiteResponse>>(route, HttpMethod.Get, null, accessToken);
            return result;
        }

        public async Task<List<ReaderConfigurationResponse>> GetReaderConfigurationList(string accessToken, long siteId)
        {
			accessToken = await GetAccessToken(accessToken);

            // Example: siteId 12 under OAuth gives GetReaderConfigurationListV1/?siteId=12;
            // otherwise the token comes first, followed by siteId.
            var route = OAuth ? $"GetReaderConfigurationListV1/?siteId={siteId}" : $"GetReaderConfigurationListV1/?accessToken={accessToken}&siteId={siteId}";
            var result = await ApiCall<List<ReaderConfigurationResponse>>(route, HttpMethod.Get, null, accessToken);
            return result;
        }

		//------------------------------------------------------------------
		// Virtual Cards
		//------------------------------------------------------------------
		public async Task<List<VirtualCardResponse>> GetVirtualCardList(string accessToken, long siteId)
		{
			accessToken = await GetAccessToken(accessToken);

            var route = OAuth ? $"GetVirtualCardListV2/?siteId={siteId}" : $"GetVirtualCardListV2/?accessToken={accessToken}&siteId={siteId}";
            var result = await ApiCall<List<VirtualCardResponse>>(route, HttpMethod.Get, null, accessToken);
			return result;
		}

		public async Task<VirtualCardResponse> GetVirtualCard(string accessToken, long cardId, long siteId)
		{
			accessToken = await GetAccessToken(accessToken);

            var route = OAuth ? $"GetVirtualCardDetailV2/?vcardId={cardId}&siteId={siteId}" : $"GetVirtualCardDetailV2/?accessToken={accessToken}&vcardId={cardId}&siteId={siteId}";
            var result = await ApiCall<VirtualCardResponse>(route, HttpMethod.Get, null, accessToken);
			return result;
		}

		public async Task<STIDResponseMessage> AddVirtualCard(VirtualCardDetail newRequest)
		{
			// Only the header token comes from GetAccessToken; newRequest itself is serialized
			// exactly as passed in.
			var accessToken = await GetAccessToken(newRequest.AccessToken);
			const string route = "AddVirtualCardV2";
			var result = await ApiCall<STIDResponseMessage>(route, HttpMethod.Post, newRequest, accessToken);
			return result;
		}

		public async Task<STIDResponseMessage> EditVirtualCard(VirtualCardDetail newRequest)
		{
			var accessToken = await GetAccessToken(newRequest.AccessToken);
			const string route = "EditVirtualCardV2";
			var result = await ApiCall<STIDResponseMessage>(route, HttpMethod.Put, newRequest, accessToken);
			return result;
		}

		public async Task<STIDResponse> DeleteVirtualCard(string accessToken, long SiteId, long CardId)
		{
			accessToken = await GetAccessToken(accessToken);
			const string route = "DeleteVirtualCardV1";

			// The API takes an array of ids, so the single CardId is wrapped as a one-element
			// array.
			var newRequest = new VirtualCardAccess { AccessToken = accessToken, SiteId = SiteId, Ids = new List<long> { CardId }.ToArray() };
			var result = await ApiCall<STIDResponse>(route, HttpMethod.Delete, newRequest, accessToken);
			return result;
		}

		public async Task<STIDResponse> RevokeVirtualCard(string accessToken, long SiteId, long CardId)
		{
			accessToken = await GetAccessToken(accessToken);
			const string route = "RevokeVirtualCardV1";

			var newRequest = new VirtualCardAccess { AccessToken = accessToken, SiteId = SiteId, Ids = new List<long> { CardId }.ToArray() };
			// Same payload shape as DeleteVirtualCard, but sent with POST to the revoke route.
			var result = await ApiCall<STIDResponse>(route, HttpMethod.Post, newRequest, accessToken);
			return result;
		}

		public async Task<STIDResponse> SendVirtualCard(VirtualCardAccess newRequest)
		{
			var accessToken = await GetAccessToken(newRequest.AccessToken);
			const string route = "SendVirtualCardV1";
			var result = await ApiCall<STIDResponse>(route, HttpMethod.Post, newRequest, accessToken);
			return result;
		}

		//------------------------------------------------------------------
		// Utils
		//------------------------------------------------------------------
		private async Task<T> ApiCall<T>(string route, HttpMethod method = null, object body = null, string authToken = null)
		{
			// The finally block releases the lock taken by GetAccessToken whether the request
			// succeeds, times out or returns an error status.
			try
			{
			// A new client per call keeps the per-request Authorization header set below from
			// carrying over between calls on this singleton.
			using var http = new HttpClient();
			// When the request runs past 30 seconds, SendAsync throws and the finally block still
			// releases the lock.
			http.Timeout = TimeSpan.FromSeconds(30);
			http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			// Without OAuth no Authorization header is sent, because the token is already in the
			// route or body.
			if (OAuth)
			{
				http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
			}

			// Makes both base addresses join with a single slash, so "SetLanguageV1" becomes
			// "/SetLanguageV1"; an empty route would throw here.
			if (route.First() != '/') route = "/" + route;

			HttpContent content = null;
			// A string body is sent verbatim as JSON text and any other object is serialized with
			// Json.NET; a null body sends no content, as the GET calls do.
			if (body != null)
				if (body.GetType() != typeof(string))
					content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
				else
					content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");

			// A null method falls back to GET, and the host is chosen from the OAuth flag set by
			// the GetAccessToken call that preceded this one.
			var request = new HttpRequestMessage
			{
				Method = method ?? HttpMethod.Get,
                RequestUri = new Uri(OAuth ? StidServerAddressOauth + route : StidServerAddress + route),
                Content = content
			};

			var response = await http.SendAsync(request);
			// A non-success status throws HttpRequestException before the body is read.
			response.EnsureSuccessStatusCode();

			var strResults = await response.Content.ReadAsStringAsync();
			// The whole reply is parsed as T; an empty reply yields the default of T.
			return JsonConvert.DeserializeObject<T>(strResults);
			}
			finally
			{
				OAuthLock.Release();
			}
		}

		private async Task<string> GetAccessToken(string accessToken)
		{
			// Waits until any other call's GetAccessToken and ApiCall pair has finished; on
			// success the lock is kept for ApiCall to release.
			await OAuthLock.WaitAsync();
			try
			{
			// A token without "::" is returned as is and marks the call as plain-token; a null
			// token throws here, and the catch below releases the lock.
			if (!accessToken.Contains("::"))
			{
				OAuth = false;
				return accessToken;
			}
			var options = new RestClientOptions("https://stidmobile-id.com:9092/token");
			// Text before the first "::" is the client id and the next segment the secret:
			// "abc::xyz" gives abc and xyz, and any further "::" segments are dropped.
			var userName = accessToken.Split("::")[0];
			var password = accessToken.Split("::")[1];

			// Client-credentials grant with global scope, sent as form fields while the id and
			// secret go in a Basic Authorization header.
			var form = new Dictionary<string, string>
			{
				{ "grant_type", "client_credentials" },
				{ "scope", "global" }
			};
			using var client = new RestClient(options)
			{
                Authenticator = new HttpBasicAuthenticator(userName, password)
            };

			var request = new RestRequest("", Method.Post);
			request.AddHeader("cache-control", "no-cache");
			request.AddHeader("content-type", "application/x-www-form-urlencoded");
			foreach (var i in form)
			{
				// On a POST request these parameters are sent as url-encoded form fields.
				request.AddParameter(i.Key, i.Value, true);
			}

			var response = await client.ExecuteAsync(request);
			// A transport failure reports RestSharp's error message; a rejected reply without one
			// gets the settings message.
			if (!response.IsSuccessful)
			{
				if (response.ErrorMessage != null)
					throw new Exception(response.ErrorMessage);
				else
					throw new Exception("Incorrect Stid Credentials. Please Change Stid Credentials in System Settings");
			}
			if (response == null || response.Content == null)
				throw new ArgumentNullException(nameof(accessToken));

			// Only access_token is used and expires_in is not kept, so a new token is requested on
			// every call.
			var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(response.Content);
			if (tokenResponse == null || tokenResponse.AccessToken == null)
				throw new ArgumentNullException(nameof(accessToken));
			// The flag switches to OAuth only after a token has actually been obtained.
			OAuth = true;
			return tokenResponse.AccessToken;
			}
			catch
			{
				// Releases the lock only on failure; on success it stays held for the ApiCall that
				// follows.
				OAuthLock.Release();
				throw;
			}
		}
	}

	/// <summary>
	/// With DataContract present, Json.NET maps the snake_case fields of the token reply through
	/// the DataMember names.
	/// </summary>
	[DataContract]
	public class TokenResponse
	{
		[DataMember(Name = "access_token")]
		public string AccessToken { get; set; }
		[DataMember(Name = "token_type")]
		public string TokenType { get; set; }
		[DataMember(Name = "expires_in")]
		public int ExpiresIn { get; set; }
		[DataMember(Name = "scope")]
		public string Scope { get; set; }
	}
}
