/*
 * Per-run state passed to each executable action: tenant, customer and partition ids, a shared
 * cookie container, the executing plan, a logger and two variable stores, one for session
 * variables and one for the previous action's result. Clone accepts a replacement last result, so
 * the copy can carry a different result from the original.
 */
using ProtectorNet.ACE.ContentWrappers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ProtectorNet.ACE.Abstract {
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
        /// <summary>
        /// The struct constraint limits this overload to value types, so reference-typed values
        /// must come from the object overload.
        /// </summary>
        Task<T> GetSessionVariable<T>(string key) where T : struct;
        Task<Dictionary<string, object>> GetSessionVariablesMaterialized();
        Task<object> GetLastResultVariable(string key);
        Task<T> GetLastResultVariable<T>(string key) where T : struct;
        void SetLastResult(IActionResult results);

        IActionContext Clone(object newLastResult);

        object GetTriggerVariable(string variableName);
    }
}
