/*
 * Implements IActionBinder, keeping the service provider passed to its constructor. Bind copies a
 * plan's parameters onto the action's properties by name: an action variable (created by the
 * action's constructor) takes the raw value through its SetValue (a dictionary variable, each
 * entry), so expressions stay unparsed until the action runs; any other writable property takes
 * the value converted to its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using ProtectorNet.ACE.Abstract;

namespace ProtectorNet.ACE.ActionVariables
{
    public class ActionBinder : IActionBinder
    {
        private readonly IServiceProvider _serviceProvider;

        public ActionBinder(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public void Bind<T>(T model, Dictionary<string, object> changes) where T : IAction
        {
            if (changes == null) return;
            foreach (var change in changes)
            {
                var prop = model.GetType().GetProperty(change.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop == null) continue;

                var current = prop.GetValue(model);
                // A plan's JSON gives nested values as JSON tokens; variables take them as plain values.
                var value = change.Value is JToken token ? Plain(token) : change.Value;
                if (current is IDictionary<string, object> dictionary && value != null)
                {
                    // A dictionary variable (headers, say) takes each entry of the given object.
                    foreach (var entry in JObject.FromObject(value))
                        dictionary[entry.Key] = entry.Value is JValue leaf ? leaf.Value : entry.Value?.ToString();
                }
                else if (current is ActionVariableBase)
                {
                    var setters = current.GetType().GetMethods().Where(m => m.Name == "SetValue" && m.GetParameters().Length == 1).ToList();
                    var setter = setters.FirstOrDefault(m => value != null && value is not string && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                        ?? setters.First(m => m.GetParameters()[0].ParameterType == typeof(string));
                    var arg = setter.GetParameters()[0].ParameterType == typeof(string) ? value?.ToString() : value;
                    setter.Invoke(current, new[] { arg });
                }
                else if (prop.CanWrite)
                {
                    prop.SetValue(model, value == null ? null : JToken.FromObject(value).ToObject(prop.PropertyType));
                }
            }
        }

        private static object Plain(JToken token)
        {
            if (token is JValue value) return value.Value;
            if (token is JArray array) return array.Select(Plain).ToList();
            return token.ToObject<Dictionary<string, object>>();
        }
    }
}
