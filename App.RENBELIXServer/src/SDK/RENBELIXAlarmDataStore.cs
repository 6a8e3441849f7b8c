/*
 * Answers the panel toolkit's data-store calls. A select request is parsed, and for the
 * AccountInfo selector the panel's integration settings are fetched from the web server over
 * SignalR and merged into the request, which is sent back. Insert, update and delete are only
 * logged. The reply is the same semicolon-separated key=value string the toolkit sent, either
 * enriched or unchanged, and an empty string signals that the lookup failed.
 */
using App.RENBELIXServer.EventBuffer;
using App.RENBELIXServer.SignalR;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using NLog;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Lang;
using System.Data.Common;
using System.Net.Sockets;
using System.Text.Json;
using BRAVEBEX.RENBELIX_InteractiveSDK;

namespace App.RENBELIXServer.SDK
{
    public class RENBELIXAlarmDataStore : IDataStore 
    {
        private readonly ILogger<RENBELIXAlarmDataStore> _logger;
        private readonly WebServerSignalRClient _webServerSignalRClient;

        public RENBELIXAlarmDataStore(ILogger<RENBELIXAlarmDataStore> logger, WebServerSignalRClient webServerSignalRClient)
        {
            _logger = logger;
            _webServerSignalRClient = webServerSignalRClient;
        }

        /// <summary>
        /// Wait blocks the calling thread for the whole server round trip. GetAlarmParams catches
        /// its own exceptions, but FromStrParam runs before it and its exception for a malformed
        /// segment reaches the caller.
        /// </summary>
        public string SelectData(string strParams)
        {
            _logger.LogInformation("SELECT DATA: {0}", strParams);
            var renbelixParams = RENBELIXAlarmParam.FromStrParam(strParams);
            var s =  GetAlarmParams(renbelixParams);
            s.Wait();
            return s.Result;
        }

        /// <summary>
        /// Only AccountInfo is acted on; any other selector is echoed back after logging. The reply
        /// is empty on any exception, on a Login Failed answer, or when the panel has no
        /// IntegrationId.
        /// </summary>
        public async Task<string> GetAlarmParams(RENBELIXAlarmParam renbelixParams)
        {
            try
            {
                string selector = renbelixParams.Selector;
                if (selector == "AccountInfo")
                {

                    // A request without the identifier throws KeyNotFoundException here, which the
                    // catch turns into an empty reply.
                    var id = renbelixParams.Params[Parameters.ITV2_Param_Identifier];
                    string panelStr = "";

                    _logger.LogTrace("panel detected by UDP Server" + id);

                    // The server is queried only when the client exists and is connected and
                    // authorized; otherwise panelStr stays empty and the request is returned
                    // unchanged.
                    if (_webServerSignalRClient != null && _webServerSignalRClient.Connection != null && _webServerSignalRClient.Connected == true && _webServerSignalRClient.Authorized == true)
                    {
                        panelStr = await _webServerSignalRClient.Connection.InvokeAsync<string>("GetAlarmPanel", id);
                        _logger.LogTrace("Panel Found" + !string.IsNullOrEmpty(panelStr));
                        // An answer of exactly Login Failed triggers a new login, but this request
                        // still gets an empty reply, so only a later lookup can succeed.
                        if (!String.IsNullOrEmpty(panelStr) && panelStr == "Login Failed")
                        {
                            await _webServerSignalRClient.Relogin();
                            return "";
                        }
                    }
                    _logger.LogTrace(" panel found" + !string.IsNullOrEmpty(panelStr) + "SignalRClient to WebServer" + _webServerSignalRClient?.ToString() + (_webServerSignalRClient != null && _webServerSignalRClient.Connection != null && _webServerSignalRClient.Connected == true && _webServerSignalRClient.Authorized == true).ToString());

                    if (!string.IsNullOrEmpty(panelStr))
                    {
                        // JSON that does not parse throws JsonException, which also ends in an
                        // empty reply.
                        DSCAPPanel? panel = JsonSerializer.Deserialize<DSCAPPanel>(panelStr);
                        _logger.LogDebug("Lookup panel {0}: {1}", id, panel?.Name ?? "<null>");

                        if (panel == null || panel.IntegrationId == null) return "";

                        // These keys are added to or overwritten in the request's own dictionary,
                        // so the reply keeps every original parameter. The key change time is
                        // always 0. ITV2_InstallersCode is a literal key, and ToLogString masks it
                        // by the same literal.
                        renbelixParams.Params[Parameters.ITV2_Param_Integration_ID] = panel.IntegrationId;
                        renbelixParams.Params[Parameters.ITV2_Param_AccessCode] = panel.IntegrationAccessCode.ToString();
                        renbelixParams.Params[Parameters.ITV2_Param_Channel_Function] = Parameters.ITV2_Param_Function_Poll_And_Notify;
                        renbelixParams.Params["ITV2_InstallersCode"] = panel.InstallerCode.ToString();
                        renbelixParams.Params[Parameters.ITV2_Param_KeyChangeTime] = "0";
                    }
                }

                
                _logger.LogInformation("RESPONSE: {0}", renbelixParams.ToLogString());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                _logger.LogError(ex.StackTrace);
                return "";
            }

            // Category falls back to the ITV2 category when the request had none.
            return renbelixParams.ToString();
        }

        /// <summary>
        /// Nothing is stored; insert, update and delete always return 0.
        /// </summary>
        public uint InsertData(string strParams)
        {
            _logger.LogInformation("INSERT DATA: {0}", strParams);
            return 0;
        }

        public uint UpdateData(string strParams)
        {
            _logger.LogInformation("UPDATE DATA: {0}", strParams);
            return 0;
        }

        public uint DeleteData(string strParams)
        {
            _logger.LogInformation("DELETE DATA: {0}", strParams);
            return 0;
        }

        public System.ComponentModel.ISite Site { get; set; }

        public event EventHandler Disposed;

        public void Dispose()
        {
        }
    }
}
