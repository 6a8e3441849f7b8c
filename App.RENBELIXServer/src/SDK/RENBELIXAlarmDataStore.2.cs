/*
 * Answers queries that arrive as parameter strings. The request is parsed into RENBELIXAlarmParam,
 * and the reply is rebuilt with ToString. Only the "AccountInfo" selector is served: the request
 * identifier finds a tenant, then that tenant's database, then the alarm panel, whose integration
 * id, access code, installer code, channel function and key-change time are written back into the
 * parameters. Insert, update and delete only log and return 0. An empty string is returned when
 * the tenant or panel is missing or when an exception is caught.
 */
using System;
using System.Linq;
using App.RENBELIXServer.Server;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract.Enums;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.SDK;

public class RENBELIXAlarmDataStore : IDataStore
{
    private readonly ILogger<RENBELIXAlarmDataStore> _logger;
    private readonly RENBELIXDataManager _renbelixDataManager;
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    
    public RENBELIXAlarmDataStore(
        ILogger<RENBELIXAlarmDataStore> logger,
        RENBELIXDataManager renbelixDataManager,
        ITenantDatabaseLocator dbLocator,
        IMultiTenantConfigurationManager multiTenantConfigurationManager)
    {
        this._logger = logger;
        this._renbelixDataManager = renbelixDataManager;
        this._dbLocator = dbLocator;
        this._multiTenantConfigurationManager = multiTenantConfigurationManager;
    }
    
    public string SelectData(string strParams)
    {
        // Parsing runs before the try, so a malformed segment throws InvalidOperationException to
        // the caller instead of producing "".
        RENBELIXAlarmParam param = RENBELIXAlarmParam.FromStrParam(strParams);
            
        try
        {
            _logger.LogInformation("SELECT DATA: {0}", strParams);
                
            switch (param.Selector)
            {
                case "AccountInfo":
                    // If the identifier key is absent, the dictionary indexer throws
                    // KeyNotFoundException, which the catch below turns into "".
                    string identifier = param.Params[Parameters.ITV2_Param_Identifier];
                    TenantConfig tenantConfig = _multiTenantConfigurationManager.GetTenantConfigByRENBELIXIntegrationId(identifier);

                    if (tenantConfig == null)
                        return string.Empty;
                    
                    // Result blocks the calling thread until the asynchronous database lookup
                    // completes.
                    MainDatabaseContext db = _dbLocator.LocateDatabase(tenantConfig.Id).Result;
                    var panelTask = this._renbelixDataManager.GetAlarmPanelAsync(db, identifier, false);
                    var panel = panelTask.Result;

                    _logger.LogInformation("Lookup panel {0}: {1}", identifier, panel?.Name ?? "<null>");
                    if (panel == null) return "";
                    // These keys are added or overwritten, and every other request key is kept, so
                    // the reply is the request plus panel data.
                    param.Params[Parameters.ITV2_Param_Integration_ID] = panel.IntegrationId;
                    param.Params[Parameters.ITV2_Param_AccessCode] = panel.IntegrationAccessCode.ToString();
                    param.Params[Parameters.ITV2_Param_Channel_Function] = Parameters.ITV2_Param_Function_Poll_And_Notify;
                    param.Params["ITV2_InstallersCode"] = panel.InstallerCode.ToString();
                    param.Params[Parameters.ITV2_Param_KeyChangeTime] = "0";

                        break;
            }

            _logger.LogInformation("SELECT DATA: {0}", strParams);
            // Only the keys are logged, so the access and installer codes never reach the log.
            _logger.LogInformation("RESPONSE: {0}", string.Join(";", param.Params.Keys));
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message );
            _logger.LogError(e.StackTrace );
            return "";
        }

        // For any other selector the switch does nothing, and the request is echoed back through
        // ToString.
        return param.ToString();
    }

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

    public void Dispose()
    {
    }
}
