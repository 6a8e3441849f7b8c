/*
 * Holds the state of one action plan run: tenant, customer and partition ids, a copy of the
 * trigger data, a concurrent session variable store, a shared cookie container and the last action
 * result. The constructor turns the trigger and initial variables into dictionaries, copying an
 * IDictionary directly and converting any other object with ObjectToIDictionary. Session values
 * are read raw or materialized, where strings the variable parser flags as expressions are
 * evaluated against this context. Dotted keys such as "Items[0].Name" are resolved against the
 * last result by a recursive walk that awaits Task<T> values on the way.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Dynamic;
using System.Reflection;
using System.Text.RegularExpressions;
using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ContentWrappers;
using ProtectorNet.ACE.ActionVariables;

namespace ProtectorNet.ACE
{
	public class ActionContext : IActionContext
	{
		private readonly IVariableParser _variableParser;
		private IActionResult lastResult;
		/// <summary>
		/// Filled only by the constructor; GetTriggerVariable only reads it.
		/// </summary>
		private readonly Dictionary<string, object> trigger;
		/// <summary>
		/// Clone passes this same instance to each copy, so cookies set through one cloned context
		/// are seen by the others.
		/// </summary>
		private CookieContainer commonCookieContainer = new();
		/// <summary>
		/// Reset and Clone assign a new dictionary here rather than clearing the existing one.
		/// </summary>
		private ConcurrentDictionary<string, object> session = new();
		public ActionContext(ILinkingLoggingManager loggingManager, IVariableParser variableParser, Guid tenantId, int customerId, IExecutableActionPlan actionPlan, object triggerInfo, object initialVariables = null)
		{
			LoggingManager = loggingManager;
			_variableParser = variableParser;
			TenantId = tenantId;
			trigger = new Dictionary<string, object>();
			Logging = ACELogLevel.INFO;
			Plan = actionPlan;
			CustomerId = customerId;
			// Without a plan, PartitionId keeps its default of 0.
			if (actionPlan != null)
				PartitionId = actionPlan.PartitionId;
			if (triggerInfo != null)
			{
				if (triggerInfo is IDictionary<string, object> trigInfo)
				{
					foreach (KeyValuePair<string, object> kvp in trigInfo)
						trigger.Add(kvp.Key, kvp.Value);
				}
				else
				{
					var trigIDict = ProtectorNet.Utilities.ObjectToIDictionary.ToIDictionary(triggerInfo);
					foreach (var kvp in trigIDict)
						trigger.Add(kvp.Key, kvp.Value);
				}
			}
			if (initialVariables != null)
			{
				if (initialVariables is IDictionary<string, object> initVars)
				{
					// Initial variables go through SetSessionVariable, so a repeated key
					// overwrites the earlier value instead of throwing.
					foreach (KeyValuePair<string, object> kvp in initVars)
						SetSessionVariable(kvp.Key, kvp.Value);
				}
				else
				{
					var varsIDict = ProtectorNet.Utilities.ObjectToIDictionary.ToIDictionary(initialVariables);
					foreach (var kvp in varsIDict)
						SetSessionVariable(kvp.Key, kvp.Value);
				}
			}
		}
		#region IActionContext Members
		public ACELogLevel Logging { get; set; }
		public CookieContainer CommonContainer => commonCookieContainer;
		public IExecutableActionPlan Plan { get; }
		public ILinkingLoggingManager LoggingManager { get; }
		public int PartitionId { get; }
		public int CustomerId { get; }
		public System.Guid TenantId { get; }

        public IActionContext Clone(object newLastResult)
        {
            // The constructor copies the session once, and the initializer then replaces that copy
            // with another one built from the pairs. Both hold the same value references, so the
            // clone can add or remove keys without touching this context. A newLastResult that is
            // not an IActionResult is wrapped in StubbedActionResult, so a lookup such as
            // "Item.Name" reaches it.
            return new ActionContext(LoggingManager, _variableParser, this.TenantId, this.CustomerId, Plan, trigger, session.ToDictionary(a => a.Key, b => b.Value))
            {
                commonCookieContainer = this.commonCookieContainer,
                lastResult = newLastResult is IActionResult ? (IActionResult)newLastResult : new StubbedActionResult() { Item = newLastResult },
                Logging = this.Logging,
                session = new ConcurrentDictionary<string, object>(session.ToList())
            };
        }

        /// <summary>
        /// Only the session and last result are cleared; trigger data, cookies and the logging
        /// level stay.
        /// </summary>
        public void Reset()
		{
			session = new ConcurrentDictionary<string, object>();
			lastResult = null;
		}
        public void SetSessionVariable(string key, object obj)
        {
            // The update factory ignores the old value, so the last write wins.
            session.AddOrUpdate(key, obj, (k, o1) => obj);
        }

        public virtual async Task<object> GetSessionVariable(string key)
        {
            // A missing key and a key stored with null both return null.
            if (!session.Keys.Contains(key)) return null;
            return session[key];
        }

        public virtual async Task<Dictionary<string, object>> GetSessionVariablesMaterialized()
        {
            var results = new Dictionary<string, object>();
            foreach (var item in session)
            {
                var rawVal = await GetSessionVariable(item.Key);
                if (rawVal is string)
                {
                    // Only strings the parser flags as expressions are evaluated; other strings
                    // and non-string values are copied unchanged.
                    if (_variableParser.IsExpression((string)rawVal))
                    {
                        var asString = await _variableParser.GetExpressionAsString(this, (string)rawVal);
                        // An expression that evaluates to null or an empty string leaves its key
                        // out of the result entirely.
                        if (String.IsNullOrEmpty(asString))
                        {
							continue;
						}
						else
                        {
                            // An extended expression gets a second, synchronous evaluation before
                            // it is stored.
                            if (this._variableParser.IsExtendedExpression(asString)) asString = this._variableParser.GetExtendedExpressionAsString(this, asString);
                            results.Add(item.Key, asString);
                        }
                    }
                    else
                    {
                        results.Add(item.Key, rawVal);
                    }
                }
                else
                {
                    results.Add(item.Key, rawVal);
                }
            }
            return results;
        }

        /// <summary>
        /// A missing key gives default(T), such as 0 for int. A stored value of another type throws
        /// on unboxing, for example a boxed long read as int.
        /// </summary>
        public virtual async Task<T> GetSessionVariable<T>(string key) where T : struct
        {
            if (!session.Keys.Contains(key)) return default(T);
            return (T)session[key];
        }

		/// <summary>
		/// Resolves the segment at pos against obj and recurses with pos + 1 until the last
		/// segment, returning null at any missing step rather than throwing.
		/// </summary>
		private async Task<object> FindLastResultVariable(string[] variableNameSplit, int pos, object obj)
		{
			if (obj is null)
				return null;
			if (variableNameSplit.Length < pos + 1)
				return null;
			var curPropName = variableNameSplit[pos];
			// Matches a trailing index: for "Items[3]" the name becomes "Items" and the index 3.
			var arrayPropMatch = new Regex("\\[[0-9]{1,}\\]$").Match(curPropName);
			if (arrayPropMatch.Success)
			{
				var adjPropName = curPropName.Replace(arrayPropMatch.Value, "");
				var allProps = obj.GetType().GetProperties();
				object arrayContainer = null;
				if (obj is ExpandoObject)
				{
					var expObj = obj as IDictionary<string, object>;
					if (!expObj.Keys.Contains(adjPropName))
						return null;
					else
						arrayContainer = (obj as IDictionary<string, object>)[adjPropName];
					expObj = null;
				}
				else if(obj is IContentWrapper)
                {
					// The wrapper gets the remaining path joined back with dots, index included.
					// For "A.B[1].C" at pos 1 it receives "B[1].C" and resolves the rest itself.
					var keyName = String.Join(".", variableNameSplit.Skip(pos).ToArray());
					return ((IContentWrapper)obj).Get(keyName);
                }
				else
				{
					var propInfo = allProps.Where(a => a.Name == adjPropName).FirstOrDefault();
					if (propInfo == null)
					{
						//No prop found. Not hard fail. This could be a templated parameter
						return null;
					}
					else
					{
						// A Task<T> property value is awaited through dynamic so that its result,
						// not the task, is indexed.
						if(CheckIfTask(propInfo.GetValue(obj)))
							arrayContainer = await (dynamic)propInfo.GetValue(obj);
						else
							arrayContainer = propInfo.GetValue(obj);
					}
				}
				if (arrayContainer == null)
					return null;
				else if (typeof(System.Collections.IList).IsAssignableFrom(arrayContainer.GetType()))
				{
					//This is the array. Return the index if it's just the var. Otherwise dig deeper			
					int index = Convert.ToInt32(arrayPropMatch.Value.Replace("[", "").Replace("]", ""));
					var ary = (System.Collections.IList)arrayContainer;
					// An index past the end returns null. A container that is not an IList also
					// returns null.
					if (ary.Count > index)
					{
						if ((pos + 1) == variableNameSplit.Length)
						{
							//No more fields to extract. Return the value
							return ary[index];
						}
						else
						{
							return await FindLastResultVariable(variableNameSplit, pos + 1, ary[index]);
						}
					}
					else
						return null;
				}
				else
					return null;
			}
			else
			{
				// ExpandoObject implements IDictionary<string, object>, so it is looked up by key
				// on this path too.
				if (obj is IDictionary<string, object>)
				{
					var dicObj = (IDictionary<string, object>)obj;
					if (dicObj.Keys.Contains(curPropName))
					{
						if ((pos + 1) == variableNameSplit.Length)
						{
							//No more fields to extract. Return the value
							return dicObj[curPropName];
						}
						else
						{
							return await FindLastResultVariable(variableNameSplit, pos + 1, dicObj[curPropName]);
						}
					}
					else
						return null;
				}
                else if (obj is IContentWrapper)
                {
                    var keyName = String.Join(".", variableNameSplit.Skip(pos).ToArray());
                    return ((IContentWrapper)obj).Get(keyName);
                }
                else
				{
					var allProps = obj.GetType().GetProperties();
					// Property names must match exactly, including case.
					var propInfo = allProps.Where(a => a.Name == curPropName).FirstOrDefault();
					if (propInfo == null)
					{
						//No prop found. Not hard fail. This could be a templated parameter
						return null;
					}
					else
					{
						if ((pos + 1) == variableNameSplit.Length)
						{
							var pv = propInfo.GetValue(obj);
							if (CheckIfTask(pv))
							{
								//No more fields to extract. Return the value
								return await (dynamic)pv;
							}
							else
							{
								return pv;
							}
						}
						var nextValue = propInfo.GetValue(obj);
						// Intermediate Task<T> values are awaited before descending, so the next
						// segment applies to the task's result.
						return await FindLastResultVariable(variableNameSplit, pos + 1, CheckIfTask(nextValue) ? await (dynamic)nextValue : nextValue); //We still need to check for Tasks in there
					}
				}
			}
		}

        private bool CheckIfTask(object val)
        {
            if (val == null) return false;
            // A non-generic Task fails this test and is returned as is.
            return val.GetType().IsGenericType && (val.GetType().GetGenericTypeDefinition() == typeof(Task<>));
        }

        /// <summary>
        /// Gets a variable from LastResult.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual async Task<object> GetLastResultVariable(string key)
		{
			// The path is split on dots and walked from the last result; with no last result set
			// the answer is null.
			return await FindLastResultVariable(key.Split('.'), 0, lastResult);
		}

		public virtual async Task<T> GetLastResultVariable<T>(string key)
			where T : struct
		{
			// Unlike the session overload, a path that is not found unboxes null here and throws
			// instead of returning default(T).
			return (T)await FindLastResultVariable(key.Split('.'), 0, lastResult);
		}

		public void SetLastResult(IActionResult results)
		{
			lastResult = results;
		}

		public virtual object GetTriggerVariable(string variableName)
		{
			// Unknown names return null, which looks the same as a name stored with null.
			if(trigger != null && trigger.Keys.Contains(variableName))
				return trigger[variableName];
			else 
				return null;
		}
        #endregion IActionContext Members
    }
}
