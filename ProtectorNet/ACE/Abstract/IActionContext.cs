/*
 * State shared by one run of an action plan: tenant, customer and partition ids, the log level,
 * the logging manager, a cookie container and the plan itself. Session variables are set
 * synchronously but read asynchronously. The previous action's result is stored with SetLastResult
 * and read back by key, and Clone gives a context that carries a different last result. The
 * generic reads accept only value types.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract
{
    public interface IActionContext
    {
        Guid TenantId { get; }

        ACELogLevel Logging { get; }

        CookieContainer CommonContainer { get; }

        IExecutableActionPlan Plan { get; }

        int PartitionId { get; }

        int CustomerId { get; }

        ILinkingLoggingManager LoggingManager { get; }

        void Reset();
        void SetSessionVariable(string key, object obj);
        Task<object> GetSessionVariable(string key);
        Task<T> GetSessionVariable<T>(string key) where T : struct;
        Task<Dictionary<string, object>> GetSessionVariablesMaterialized();
        Task<object> GetLastResultVariable(string key);
        Task<T> GetLastResultVariable<T>(string key) where T : struct;
        void SetLastResult(IActionResult results);
        IActionContext Clone(object newLastResult);
        Task<object> GetTriggerVariable(string variableName);
    }
}
